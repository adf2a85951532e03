/*
 * Serves as a WCF named-pipe endpoint that lets module processes drive and query this application
 * through one shared object. OpenHost registers the single instance with a ServiceHost, so every
 * call reaches the same object and, through it, the shared GlobalProperties and
 * CredentialsAndLicenses singletons. Commands either raise the static GenericCommandEvent for
 * in-process subscribers or write settings into GlobalProperties. Requests read settings,
 * credentials and the seen-client list back out, mostly as strings. The authenticate and cloke
 * requests add entries to and remove them from SeenClients, which requestallclients returns joined
 * with '|'.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.ServiceModel;
using System.Windows;
using ClientServerLib;
using CommonLib.HelperCode;

namespace CalmeRia.HelperCode
{
    //Singleton
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public sealed class ServerTalker : IModuleTalker
    {
        /// <summary>
        /// Private so the static field below is the only instance; the ServiceHost constructor that
        /// takes an object needs InstanceContextMode.Single, so WCF serves every call with that
        /// object instead of creating its own.
        /// </summary>
        private ServerTalker()
        {
        }

        public static ServerTalker Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Starts with an empty handler so the event is never null and can be raised without a null
        /// check; it is static, so subscribers attach without going through Instance.
        /// </summary>
        public static event EventHandler<GenericCommandEventArgs> GenericCommandEvent = (sender, e) => { };
        private static readonly ServerTalker instance = new ServerTalker();

        //Host the singleton on net.pipe://localhost/<pipeName>, the modules are started with server=<pipeName>
        public static ServiceHost OpenHost(string pipeName)
        {
            // The caller owns the returned host and must close it to stop listening on the pipe.
            ServiceHost host = new ServiceHost(Instance, new Uri("net.pipe://localhost"));
            host.AddServiceEndpoint(typeof(IModuleTalker), new NetNamedPipeBinding(), pipeName);
            host.Open();
            return host;
        }

        public bool GenericCommand(string command)
        {
            // Parameters are always null here, and true is returned whether or not any handler
            // acted on the command.
            GenericCommandEvent(this, new GenericCommandEventArgs(command, null));
            return true;
        }

        public bool GenericCommandWithParams(string command, object parameters)
        {
            bool returnVal = true;

            try
            {
                // Lower-casing makes matching case-insensitive, so "SetLastFarm" hits the
                // setlastfarm case; a null command throws inside the try and ends in the message
                // box and false.
                switch (command.ToLowerInvariant())
                {
                    case "setlastgrower":
                        GlobalProperties.Instance.LastGrower = parameters.ToString();
                        break;
                    case "setlastfarm":
                        GlobalProperties.Instance.LastFarm = parameters.ToString();
                        break;
                    case "setlastfield":
                        GlobalProperties.Instance.LastField = parameters.ToString();
                        break;
                    case "setselectedcomport":
                        GlobalProperties.Instance.SelectedComPort = parameters.ToString();
                        break;
                    case "setselectedbaudrate":
                        // Convert.ToInt32 accepts an int or a numeric string, for example "9600"
                        // gives 9600; text such as "fast" throws FormatException, which the catch
                        // turns into false.
                        GlobalProperties.Instance.SelectedBaudRate = Convert.ToInt32(parameters);
                        break;
                    case "setselecteddatabits":
                        GlobalProperties.Instance.SelectedDataBits = Convert.ToInt32(parameters);
                        break;
                    case "setselectedparity":
                        // Enum.Parse accepts a member name such as "Even" or a numeric string; an
                        // unknown name throws ArgumentException and the command reports false.
                        GlobalProperties.Instance.SelectedParity = (Parity)Enum.Parse(typeof(Parity), parameters.ToString());
                        break;
                    case "setselectedstopbits":
                        GlobalProperties.Instance.SelectedStopBits = (StopBits)Enum.Parse(typeof(StopBits), parameters.ToString());
                        break;
                    case "setselectedhandshake":
                        GlobalProperties.Instance.SelectedHandshake = (Handshake)Enum.Parse(typeof(Handshake), parameters.ToString());
                        break;
                    // An unknown command returns false silently, while a failing known command
                    // also shows a message.
                    default:
                        returnVal = false;
                        break;
                }
            }
            catch (Exception e)
            {
                // MessageBox.Show is modal, so the remote call does not return until the user
                // dismisses the box.
                ShowMessage("There was a problem with the GenericCommand '" + command + "'"
                                + Environment.NewLine + e.Message);
                returnVal = false;
            }

            return returnVal;
        }

        public object GenericRequest(string request)
        {
            try
            {
                switch (request.ToLowerInvariant())
                {
                    case "proofoflife":
                        // Lets a module check that the server process is up and answering.
                        return "Living!";
                    case "requestallclients":
                        string seenClients = string.Empty;
                        foreach (PidNamePair pidName in CredentialsAndLicenses.Instance.SeenClients)
                        {
                            // Joins the string form of each seen client, for example A and B give
                            // "A|B|" before the trailing separator is cut to leave "A|B"; an empty
                            // list returns the empty string.
                            seenClients += pidName + "|";
                        }
                        if (seenClients.Length > 0)
                        {
                            seenClients = seenClients.Remove(seenClients.Length - 1);
                        }
                        return seenClients;

                    //Get the license path
                    case "licenseareapath":
                        return GlobalProperties.Instance.LicenseAreaPath;

                    //Get username/Password
                    case "username":
                        return CredentialsAndLicenses.Instance.UserCredentials.Username;
                    case "password":
                        return CredentialsAndLicenses.Instance.UserCredentials.Password;

                    //Send Properties
                    case "defaultnumberofclasses":
                        // This case and the next few numeric and boolean ones return boxed values
                        // rather than strings, so the caller must cast to the matching type.
                        return GlobalProperties.Instance.DefaultNumberOfClasses;
                    case "defaultclassificationmethod":
                        return GlobalProperties.Instance.DefaultClassificationMethod.ToString();
                    case "minimumzonesize":
                        return GlobalProperties.Instance.MinimumZoneSize;
                    case "removesmallzones":
                        return GlobalProperties.Instance.RemoveSmallZones;
                    case "areapersample":
                        return GlobalProperties.Instance.AreaPerSample;
                    case "defaultareatype":
                        return GlobalProperties.Instance.AreaType.ToString();
                    case "defaultvolumetype":
                        return GlobalProperties.Instance.VolumeType.ToString();
                    case "defaultlengthtype":
                        return GlobalProperties.Instance.LengthType.ToString();
                    case "defaultwaterdepthtype":
                        return GlobalProperties.Instance.WaterDepthType.ToString();
                    case "defaultirrigationvolumetype":
                        return GlobalProperties.Instance.IrrigationVolumeType.ToString();
                    case "defaultpagetype":
                        return GlobalProperties.Instance.PageType.ToString();
                    case "customlogopath":
                        return GlobalProperties.Instance.CustomLogoPath.ToString();
                    case "customfooterpath":
                        return GlobalProperties.Instance.CustomFooterPath.ToString();
                    case "selectedpagetemplate":
                        return GlobalProperties.Instance.SelectedPageTemplate.ToString();
                    case "selectedcomport":
                        return GlobalProperties.Instance.SelectedComPort.ToString();
                    case "selectedbaudrate":
                        return GlobalProperties.Instance.SelectedBaudRate.ToString();
                    case "selecteddatabits":
                        return GlobalProperties.Instance.SelectedDataBits.ToString();
                    case "selectedparity":
                        return GlobalProperties.Instance.SelectedParity.ToString();
                    case "selectedstopbits":
                        return GlobalProperties.Instance.SelectedStopBits.ToString();
                    case "selectedhandshake":
                        return GlobalProperties.Instance.SelectedHandshake.ToString();
                }
            }
            catch (Exception e)
            {
                ShowMessage("There was a problem with the GenericRequest '" + request + "'"
                                + Environment.NewLine + e.Message);
            }

            // Reached by any unrecognised request and after any caught exception, so a null result
            // does not tell the caller which of the two happened.
            return null;
        }

        public object GenericRequestWithParams(string request, object parameters)
        {
            // Traces every call and its arguments to the console before dispatching.
            Console.WriteLine("GenericRequestWithParams");
            Console.WriteLine("request = " + request);
            Console.WriteLine("parameters = " + parameters.ToString());
            switch (request.ToLowerInvariant())
            {
                //Decloak a new client
                case "authenticate":
                    // The parameter's string form is handed to the PidNamePair constructor to
                    // build the client key.
                    var targetClient = new PidNamePair(parameters.ToString());

                    //If we have the specified license, tell it that we have seen it
                    if (!CredentialsAndLicenses.Instance.SeenClients.Contains(targetClient))
                    {
                        // The client is recorded before the license check, so it appears in
                        // requestallclients even when the check below returns false.
                        CredentialsAndLicenses.Instance.SeenClients.Add(targetClient);
                    }

                    // The license lookup uses only the client's Name, and the bool result goes
                    // back to the module boxed.
                    return CredentialsAndLicenses.Instance.LicenseExistsAndIsCurrent(targetClient.Name);

                //Cloak a client
                case "cloke":
                    // Reuses the targetClient variable declared in the authenticate case, since
                    // both cases share the switch's scope.
                    targetClient = new PidNamePair(parameters.ToString());

                    //If we have seen the specified client, cloak it
                    if (CredentialsAndLicenses.Instance.SeenClients.Contains(targetClient))
                    {
                        CredentialsAndLicenses.Instance.SeenClients.Remove(targetClient);
                        // True means an entry was removed; false means the client was not in the
                        // list; an unknown request falls through to null.
                        return true;
                    }

                    return false;
            }

            return null;
        }


        //MessageBox kept out of the requests so that they run without WPF loaded
        private static void ShowMessage(string message)
        {
            MessageBox.Show(message);
        }

        public void RequestShutdown()
        {
            // Invoke runs Shutdown on the UI thread, which owns the Application, and blocks the
            // calling thread until it has been dispatched.
            Application.Current.Dispatcher.Invoke(() => Application.Current.Shutdown());
        }

        public int RequestProcessId()
        {
            // Returns this server's own process id, which lets a module identify the process it is
            // talking to.
            return Process.GetCurrentProcess().Id;
        }
    }

    /// <summary>
    /// Carries a command name and optional parameters to GenericCommandEvent handlers; both are set
    /// once in the constructor and exposed read-only.
    /// </summary>
    public class GenericCommandEventArgs : EventArgs
    {
        private string _command;
        private object _parameters;

        public GenericCommandEventArgs(string command, object parameters)
        {
            _command = command;
            _parameters = parameters;
        }

        public string Command
        {
            get { return _command; }
        }

        public object Parameters
        {
            get { return _parameters; }
        }
    }
}
