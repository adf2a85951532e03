/*
 * Keeps one lazily built WCF named-pipe channel to a server process and exposes each server call
 * as a static method, so any part of the client can query or update settings held by the server
 * without managing a connection. Each method first builds the ChannelFactory and proxy if
 * pipeProxy is still null, using an endpoint name read from the command line, so no separate setup
 * call is needed. It then sends a string key through GenericRequest, GenericRequestWithParams or
 * GenericCommandWithParams and converts the reply with Convert or Enum.Parse. Failures are handled
 * three ways: the liveness, client-list and license calls return message text, the setters and
 * RequestShutdown swallow the error, and the typed getters throw a new Exception.
 */
using System;
using System.ServiceModel;
using CommonLib.HelperCode;
using ClientServerLib;
using System.IO.Ports;

namespace ClientLib
{
	/// <summary>
	/// Sealed, with a private constructor, so the static instance is the only object of this type;
	/// all real work uses static members and static fields, so the instance itself carries no
	/// state.
	/// </summary>
	public sealed class ServerPipe
	{
		/// <summary>
		/// Created once during the type's static initialisation, before any code can read Instance.
		/// </summary>
		private static readonly ServerPipe instance = new ServerPipe();
		/// <summary>
		/// Shared by every method: whichever call runs first creates it and all later calls reuse
		/// it. Nothing in this class sets it back to null, so once it exists no method builds
		/// another one.
		/// </summary>
		private static IModuleTalker pipeProxy;
		/// <summary>
		/// Replaced only together with pipeProxy, which in this class happens only while pipeProxy
		/// is null.
		/// </summary>
		private static ChannelFactory<IModuleTalker> pipeFactory;
		/// <summary>
		/// Starts empty so that the first read of ServerPipeEndPointName goes to the command line.
		/// </summary>
		private static string _ServerPipeEndPointName = string.Empty;

    private ServerPipe() { }
		

    public static ServerPipe Instance
    {
			get { return instance; }
		}

    public static string ServerPipeEndPointName
    {
			get
			{
				// Null and empty both trigger a lookup, so a lookup that yields nothing is
				// repeated on the next read rather than cached; a non-empty value is kept for the
				// rest of the process.
				if ((_ServerPipeEndPointName == null) || (_ServerPipeEndPointName.Length == 0))
				{
					// The value of the argument named server becomes the last segment of the pipe
					// address.
					_ServerPipeEndPointName = ComandLineArgs.ValueOfArg("server");
				}
				return _ServerPipeEndPointName;
			}
		}
		

#region Off-loaded generic requests to server process				
    /// <summary>
    /// Sends the proofoflife key and returns the reply as text. Any failure, including building the
    /// channel, returns the fixed not-licensed message instead of throwing, so callers must compare
    /// the text to tell success from failure.
    /// </summary>
    public static string CheckServerPipe()
    {
			  string pidname = string.Empty; 
				try
				{
					if (ServerPipe.pipeProxy == null)
					{
						pipeFactory = new ChannelFactory<IModuleTalker>(new NetNamedPipeBinding(), new EndpointAddress("net.pipe://localhost/" + ServerPipeEndPointName));
						// CreateChannel does not open the pipe by itself; connection problems
						// surface on the first call through the proxy and land in the catch below.
						pipeProxy = pipeFactory.CreateChannel();
					}
					// Convert.ToString turns a null reply into an empty string instead of
					// throwing.
					pidname = Convert.ToString(pipeProxy.GenericRequest("proofoflife"));
				}
				catch (Exception)
				{
					pidname = "Sorry, this program is not licensed to be run as a stand alone application and could not contact the authenticating server."; 
				}
				return pidname;
		}
		
		/// <summary>
		/// Same shape as CheckServerPipe, but with the requestallclients key; on failure the caller
		/// gets the same not-licensed message.
		/// </summary>
		public static string RequestAllClients()
		{
			  string clientdetails = string.Empty;
				try
				{
					if (ServerPipe.pipeProxy == null)
					{
						pipeFactory = new ChannelFactory<IModuleTalker>(new NetNamedPipeBinding(), new EndpointAddress("net.pipe://localhost/" + ServerPipeEndPointName));
						pipeProxy = pipeFactory.CreateChannel();
					}
					clientdetails = Convert.ToString(pipeProxy.GenericRequest("requestallclients"));
				}
				catch (Exception)
				{
					clientdetails = "Sorry, this program is not licensed to be run as a stand alone application and could not contact the authenticating server."; 
				}
				return clientdetails;
		}

    /// <summary>
    /// Calls the contract's own RequestShutdown operation instead of a generic key. Errors are
    /// written to the console and not rethrown, so the caller cannot tell whether the server
    /// received the request.
    /// </summary>
    public static void RequestShutdown()
    {
			  string pidname = string.Empty;
			  try
				{
					if (ServerPipe.pipeProxy == null)
					{
						pipeFactory = new ChannelFactory<IModuleTalker>(new NetNamedPipeBinding(), new EndpointAddress("net.pipe://localhost/" + ServerPipeEndPointName));
						pipeProxy = pipeFactory.CreateChannel();
					}
					pipeProxy.RequestShutdown();
				}
				catch (Exception e)
				{
					Console.WriteLine("crap, problem with RequestShutdown() " + e.Message);
				}
		}
		#endregion
		
		#region authentication of license calls
    /// <summary>
    /// Asks the server to authenticate the given pair, stores the outcome in License.IsValid, and
    /// returns authenticated, a could-not-be-authenticated message, or a not-licensed message.
    /// </summary>
    public static string CheckLicense(PidNamePair pidNamePair)
    {
      string result = string.Empty; 
			// Reading the property here can trigger the command-line lookup. With no endpoint name
			// the server is never contacted and License.IsValid is left as it was.
			if ((ServerPipeEndPointName == null) || (ServerPipeEndPointName.Length == 0))
			{
				result = "Sorry, this program is not licensed to be run as a stand alone application"; 
			}
			else
			{
        try
        {
          if (ServerPipe.pipeProxy == null)
          {
            pipeFactory = new ChannelFactory<IModuleTalker>(new NetNamedPipeBinding(), new EndpointAddress("net.pipe://localhost/" + ServerPipeEndPointName));
            pipeProxy = pipeFactory.CreateChannel();
          }
          // The pair is sent in its ToString form. A reply of "true" sets IsValid to true. A reply
          // that Convert.ToBoolean cannot read throws before the assignment, so IsValid keeps its
          // earlier value and the catch supplies the result.
          License.IsValid = Convert.ToBoolean(pipeProxy.GenericRequestWithParams("authenticate", pidNamePair.ToString()));
					// "authenticated" is the only success text that callers can match on.
					result = (License.IsValid == true) ? "authenticated" : "Sorry, this program could not be authenticated";
        }
        catch (Exception e)
        {
					// Unlike the other failure messages in this class, this one carries the
					// exception text on a second line.
					result = "Sorry, this program is not licensed to be run as a stand alone application and could not contact the authenticating server." + Environment.NewLine + e.Message;
        }
			}
			return result;
		}

    /// <summary>
    /// Sends the pair under the cloke key and returns the boolean reply as text. The empty-name and
    /// failure cases return the same messages as CheckLicense but leave License untouched.
    /// </summary>
    public static string Cloke(PidNamePair pidNamePair)
    {
      string pidname = string.Empty; 
			// An empty name returns the not-licensed message at once and never contacts the
			// server.
			if (ServerPipeEndPointName.Length == 0)
			{
				pidname = "Sorry, this program is not licensed to be run as a stand alone application"; 
			}
			else
			{
        try
        {
          if (ServerPipe.pipeProxy == null)
          {
            pipeFactory = new ChannelFactory<IModuleTalker>(new NetNamedPipeBinding(), new EndpointAddress("net.pipe://localhost/" + ServerPipeEndPointName));
            pipeProxy = pipeFactory.CreateChannel();
          }
          // Converting to bool and back turns the reply into True or False, so a reply of "true"
          // comes back as "True". A reply that is not a boolean throws and yields the failure
          // message.
          pidname = Convert.ToBoolean(pipeProxy.GenericRequestWithParams("cloke", pidNamePair.ToString())).ToString();
        }
        catch (Exception)
        {
					pidname = "Sorry, this program is not licensed to be run as a stand alone application and could not contact the authenticating server."; 
        }
			}
			return pidname;
    }


    /// <summary>
    /// Sends the value with the setlastgrower key. The converted reply is discarded, so the
    /// conversion's only effect is to throw on a non-boolean reply, which the empty catch then
    /// hides along with any pipe error.
    /// </summary>
    public static void SetLastGrower(string lastGrower)
    {
			try
			{
				if (ServerPipe.pipeProxy == null)
				{
					pipeFactory = new ChannelFactory<IModuleTalker>(new NetNamedPipeBinding(), new EndpointAddress("net.pipe://localhost/" + ServerPipeEndPointName));
					pipeProxy = pipeFactory.CreateChannel();
				}
				Convert.ToBoolean(pipeProxy.GenericCommandWithParams("setlastgrower", lastGrower));
			}
			catch (Exception)
			{
			}
		}
		
    /// <summary>
    /// Same pattern as SetLastGrower, with the setlastfarm key; the caller never learns whether the
    /// server stored the value.
    /// </summary>
    public static void SetLastFarm(string lastFarm)
    {
			try
			{
				if (ServerPipe.pipeProxy == null)
				{
					pipeFactory = new ChannelFactory<IModuleTalker>(new NetNamedPipeBinding(), new EndpointAddress("net.pipe://localhost/" + ServerPipeEndPointName));
					pipeProxy = pipeFactory.CreateChannel();
				}
				Convert.ToBoolean(pipeProxy.GenericCommandWithParams("setlastfarm", lastFarm));
			}
			catch (Exception)
			{
			}
		}

    /// <summary>
    /// Same pattern again, with the setlastfield key.
    /// </summary>
    public static void SetLastField(string lastField)
    {
			try
			{
				if (ServerPipe.pipeProxy == null)
				{
					pipeFactory = new ChannelFactory<IModuleTalker>(new NetNamedPipeBinding(), new EndpointAddress("net.pipe://localhost/" + ServerPipeEndPointName));
					pipeProxy = pipeFactory.CreateChannel();
				}
				Convert.ToBoolean(pipeProxy.GenericCommandWithParams("setlastfield", lastField));
			}
			catch (Exception)
			{
			}
		}

    /// <summary>
    /// The typed getters from here down share one shape. The reply for a fixed key is converted to
    /// the return type, and any error from the pipe or the conversion is rethrown as a plain
    /// Exception: the fixed prefix, a newline, then the inner message. Callers cannot catch by the
    /// original exception type.
    /// </summary>
    public static int DefaultNumberOfClasses()
    {
			try
			{
				if (ServerPipe.pipeProxy == null)
				{
					pipeFactory = new ChannelFactory<IModuleTalker>(new NetNamedPipeBinding(), new EndpointAddress("net.pipe://localhost/" + ServerPipeEndPointName));
					pipeProxy = pipeFactory.CreateChannel();
				}
				// Convert.ToInt32 accepts a numeric reply or numeric text such as "5"; a null
				// reply converts to 0 instead of failing.
				return Convert.ToInt32(pipeProxy.GenericRequest("DefaultNumberOfClasses"));
			}
			catch(Exception e)
			{
				throw new Exception("Something wrong with the pipeProxy?" + Environment.NewLine + e.Message);
			}
		}
		
    public static bool RemoveSmallZones()
    {
			try
			{
				if (ServerPipe.pipeProxy == null)
				{
					pipeFactory = new ChannelFactory<IModuleTalker>(new NetNamedPipeBinding(), new EndpointAddress("net.pipe://localhost/" + ServerPipeEndPointName));
					pipeProxy = pipeFactory.CreateChannel();
				}
				// A null reply converts to false. Text is read as true or false in any letter
				// case; anything else throws and is wrapped.
				return Convert.ToBoolean(pipeProxy.GenericRequest("RemoveSmallZones"));
			}
			catch(Exception e)
			{
				throw new Exception("Something wrong with the pipeProxy?" + Environment.NewLine + e.Message);
			}
		}

    public static double MinimumZoneSize()
    {
			try
			{
				if (ServerPipe.pipeProxy == null)
				{
					pipeFactory = new ChannelFactory<IModuleTalker>(new NetNamedPipeBinding(), new EndpointAddress("net.pipe://localhost/" + ServerPipeEndPointName));
					pipeProxy = pipeFactory.CreateChannel();
				}
				// Text replies are parsed with the client's current culture, so the decimal
				// separator in the reply has to match that culture.
				return Convert.ToDouble(pipeProxy.GenericRequest("MinimumZoneSize"));
			}
			catch(Exception e)
			{
				throw new Exception("Something wrong with the pipeProxy?" + Environment.NewLine + e.Message);
			}
		}
		
    public static string DefaultClassificationMethod()
    {
			try
			{
				if (ServerPipe.pipeProxy == null)
				{
					pipeFactory = new ChannelFactory<IModuleTalker>(new NetNamedPipeBinding(), new EndpointAddress("net.pipe://localhost/" + ServerPipeEndPointName));
					pipeProxy = pipeFactory.CreateChannel();
				}
				// The reply is returned as text without checking it against any list of method
				// names.
				return Convert.ToString(pipeProxy.GenericRequest("DefaultClassificationMethod"));
			}
			catch(Exception e)
			{
				throw new Exception("Something wrong with the pipeProxy?" + Environment.NewLine + e.Message);
			}
		}

    public static double AreaPerSample()
    {
			try
			{
				if (ServerPipe.pipeProxy == null)
				{
					pipeFactory = new ChannelFactory<IModuleTalker>(new NetNamedPipeBinding(), new EndpointAddress("net.pipe://localhost/" + ServerPipeEndPointName));
					pipeProxy = pipeFactory.CreateChannel();
				}
				// Converted the same way as MinimumZoneSize, so the same culture rule applies to
				// text replies.
				return Convert.ToDouble(pipeProxy.GenericRequest("AreaPerSample"));
			}
			catch(Exception e)
			{
				throw new Exception("Something wrong with the pipeProxy?" + Environment.NewLine + e.Message);
			}
		}
		
    /// <summary>
    /// This getter and the volume, length, water-depth, irrigation-volume and page type getters
    /// below each return the reply text unchanged, with an empty string for a null reply.
    /// </summary>
    public static string DefaultAreaType()
    {
			try
			{
				if (ServerPipe.pipeProxy == null)
				{
					pipeFactory = new ChannelFactory<IModuleTalker>(new NetNamedPipeBinding(), new EndpointAddress("net.pipe://localhost/" + ServerPipeEndPointName));
					pipeProxy = pipeFactory.CreateChannel();
				}
				return Convert.ToString(pipeProxy.GenericRequest("DefaultAreaType"));
			}
			catch(Exception e)
			{
				throw new Exception("Something wrong with the pipeProxy?" + Environment.NewLine + e.Message);
			}
		}

    public static string DefaultVolumeType()
    {
			try
			{
				if (ServerPipe.pipeProxy == null)
				{
					pipeFactory = new ChannelFactory<IModuleTalker>(new NetNamedPipeBinding(), new EndpointAddress("net.pipe://localhost/" + ServerPipeEndPointName));
					pipeProxy = pipeFactory.CreateChannel();
				}
				return Convert.ToString(pipeProxy.GenericRequest("DefaultVolumeType"));
			}
			catch(Exception e)
			{
				throw new Exception("Something wrong with the pipeProxy?" + Environment.NewLine + e.Message);
			}
		}

    public static string DefaultLengthType()
    {
			try
			{
				if (ServerPipe.pipeProxy == null)
				{
					pipeFactory = new ChannelFactory<IModuleTalker>(new NetNamedPipeBinding(), new EndpointAddress("net.pipe://localhost/" + ServerPipeEndPointName));
					pipeProxy = pipeFactory.CreateChannel();
				}
				return Convert.ToString(pipeProxy.GenericRequest("DefaultLengthType"));
			}
			catch(Exception e)
			{
				throw new Exception("Something wrong with the pipeProxy?" + Environment.NewLine + e.Message);
			}
		}

    public static string DefaultWaterDepthType()
    {
			try
			{
				if (ServerPipe.pipeProxy == null)
				{
					pipeFactory = new ChannelFactory<IModuleTalker>(new NetNamedPipeBinding(), new EndpointAddress("net.pipe://localhost/" + ServerPipeEndPointName));
					pipeProxy = pipeFactory.CreateChannel();
				}
				return Convert.ToString(pipeProxy.GenericRequest("DefaultWaterDepthType"));
			}
			catch(Exception e)
			{
				throw new Exception("Something wrong with the pipeProxy?" + Environment.NewLine + e.Message);
			}
		}

    public static string DefaultIrrigationVolumeType()
    {
			try
			{
				if (ServerPipe.pipeProxy == null)
				{
					pipeFactory = new ChannelFactory<IModuleTalker>(new NetNamedPipeBinding(), new EndpointAddress("net.pipe://localhost/" + ServerPipeEndPointName));
					pipeProxy = pipeFactory.CreateChannel();
				}
				return Convert.ToString(pipeProxy.GenericRequest("DefaultIrrigationVolumeType"));
			}
			catch(Exception e)
			{
				throw new Exception("Something wrong with the pipeProxy?" + Environment.NewLine + e.Message);
			}
		}



    public static string DefaultPageType()
    {
			try
			{
				if (ServerPipe.pipeProxy == null)
				{
					pipeFactory = new ChannelFactory<IModuleTalker>(new NetNamedPipeBinding(), new EndpointAddress("net.pipe://localhost/" + ServerPipeEndPointName));
					pipeProxy = pipeFactory.CreateChannel();
				}
				return Convert.ToString(pipeProxy.GenericRequest("DefaultPageType"));
			}
			catch(Exception e)
			{
				throw new Exception("Something wrong with the pipeProxy?" + Environment.NewLine + e.Message);
			}
		}

    /// <summary>
    /// Returns whatever path text the server holds; nothing here checks that the path exists.
    /// </summary>
    public static string CustomLogoPath()
    {
			try
			{
				if (ServerPipe.pipeProxy == null)
				{
					pipeFactory = new ChannelFactory<IModuleTalker>(new NetNamedPipeBinding(), new EndpointAddress("net.pipe://localhost/" + ServerPipeEndPointName));
					pipeProxy = pipeFactory.CreateChannel();
				}
				return Convert.ToString(pipeProxy.GenericRequest("CustomLogoPath"));
			}
			catch(Exception e)
			{
				throw new Exception("Something wrong with the pipeProxy?" + Environment.NewLine + e.Message);
			}
		}

    /// <summary>
    /// Same handling as CustomLogoPath, with the CustomFooterPath key.
    /// </summary>
    public static string CustomFooterPath()
    {
			try
			{
				if (ServerPipe.pipeProxy == null)
				{
					pipeFactory = new ChannelFactory<IModuleTalker>(new NetNamedPipeBinding(), new EndpointAddress("net.pipe://localhost/" + ServerPipeEndPointName));
					pipeProxy = pipeFactory.CreateChannel();
				}
				return Convert.ToString(pipeProxy.GenericRequest("CustomFooterPath"));
			}
			catch(Exception e)
			{
				throw new Exception("Something wrong with the pipeProxy?" + Environment.NewLine + e.Message);
			}
		}
		
    /// <summary>
    /// Returns the template name as the server reports it; an empty string means the reply was null
    /// or empty.
    /// </summary>
    public static string SelectedPageTemplate()
    {
			try
			{
				if (ServerPipe.pipeProxy == null)
				{
					pipeFactory = new ChannelFactory<IModuleTalker>(new NetNamedPipeBinding(), new EndpointAddress("net.pipe://localhost/" + ServerPipeEndPointName));
					pipeProxy = pipeFactory.CreateChannel();
				}
				return Convert.ToString(pipeProxy.GenericRequest("SelectedPageTemplate"));
			}
			catch(Exception e)
			{
				throw new Exception("Something wrong with the pipeProxy?" + Environment.NewLine + e.Message);
			}
		}

    /// <summary>
    /// Returned as plain text like the other path getters; nothing here reads the path.
    /// </summary>
    public static string LicenseAreaPath()
    {
			try
			{
				if (ServerPipe.pipeProxy == null)
				{
					pipeFactory = new ChannelFactory<IModuleTalker>(new NetNamedPipeBinding(), new EndpointAddress("net.pipe://localhost/" + ServerPipeEndPointName));
					pipeProxy = pipeFactory.CreateChannel();
				}
				return Convert.ToString(pipeProxy.GenericRequest("LicenseAreaPath"));
			}
			catch(Exception e)
			{
				throw new Exception("Something wrong with the pipeProxy?" + Environment.NewLine + e.Message);
			}
		}

    /// <summary>
    /// Returned as the server's text, with no processing on this side.
    /// </summary>
    public static string Username()
    {
			try
			{
				if (ServerPipe.pipeProxy == null)
				{
					pipeFactory = new ChannelFactory<IModuleTalker>(new NetNamedPipeBinding(), new EndpointAddress("net.pipe://localhost/" + ServerPipeEndPointName));
					pipeProxy = pipeFactory.CreateChannel();
				}
				return Convert.ToString(pipeProxy.GenericRequest("Username"));
			}
			catch(Exception e)
			{
				throw new Exception("Something wrong with the pipeProxy?" + Environment.NewLine + e.Message);
			}
		}

    /// <summary>
    /// Like Username, the value crosses the pipe as plain text and is returned as is.
    /// </summary>
    public static string Password()
    {
			try
			{
				if (ServerPipe.pipeProxy == null)
				{
					pipeFactory = new ChannelFactory<IModuleTalker>(new NetNamedPipeBinding(), new EndpointAddress("net.pipe://localhost/" + ServerPipeEndPointName));
					pipeProxy = pipeFactory.CreateChannel();
				}
				return Convert.ToString(pipeProxy.GenericRequest("Password"));
			}
			catch(Exception e)
			{
				throw new Exception("Something wrong with the pipeProxy?" + Environment.NewLine + e.Message);
			}
		}

    /// <summary>
    /// This getter and the baud-rate, data-bits, parity, stop-bits and handshake getters below
    /// return the serial settings held by the server, typed for System.IO.Ports.
    /// </summary>
    public static string SelectedComPort()
    {
			try
			{
				if (ServerPipe.pipeProxy == null)
				{
					pipeFactory = new ChannelFactory<IModuleTalker>(new NetNamedPipeBinding(), new EndpointAddress("net.pipe://localhost/" + ServerPipeEndPointName));
					pipeProxy = pipeFactory.CreateChannel();
				}
				return Convert.ToString(pipeProxy.GenericRequest("SelectedComPort"));
			}
			catch(Exception e)
			{
				throw new Exception("Something wrong with the pipeProxy?" + Environment.NewLine + e.Message);
			}
		}

    public static Int32 SelectedBaudRate()
    {
			try
			{
				if (ServerPipe.pipeProxy == null)
				{
					pipeFactory = new ChannelFactory<IModuleTalker>(new NetNamedPipeBinding(), new EndpointAddress("net.pipe://localhost/" + ServerPipeEndPointName));
					pipeProxy = pipeFactory.CreateChannel();
				}
				// A text reply such as "9600" parses to 9600; a null reply becomes 0.
				return Convert.ToInt32(pipeProxy.GenericRequest("SelectedBaudRate"));
			}
			catch(Exception e)
			{
				throw new Exception("Something wrong with the pipeProxy?" + Environment.NewLine + e.Message);
			}
		}

    public static Int32 SelectedDataBits()
    {
			try
			{
				if (ServerPipe.pipeProxy == null)
				{
					pipeFactory = new ChannelFactory<IModuleTalker>(new NetNamedPipeBinding(), new EndpointAddress("net.pipe://localhost/" + ServerPipeEndPointName));
					pipeProxy = pipeFactory.CreateChannel();
				}
				return Convert.ToInt32(pipeProxy.GenericRequest("SelectedDataBits"));
			}
			catch(Exception e)
			{
				throw new Exception("Something wrong with the pipeProxy?" + Environment.NewLine + e.Message);
			}
		}

    public static Parity SelectedParity()
    {
			try
			{
				if (ServerPipe.pipeProxy == null)
				{
					pipeFactory = new ChannelFactory<IModuleTalker>(new NetNamedPipeBinding(), new EndpointAddress("net.pipe://localhost/" + ServerPipeEndPointName));
					pipeProxy = pipeFactory.CreateChannel();
				}
				// The reply is read as an enum member name. SetSelectedParity sends the name, so
				// Parity.Even goes out as "Even" and parses back to Parity.Even. Enum.Parse here
				// is case-sensitive and also accepts numeric text; a null reply throws on ToString
				// and is wrapped like any other error.
				return (Parity) Enum.Parse(typeof(Parity), pipeProxy.GenericRequest("SelectedParity").ToString());
			}
			catch(Exception e)
			{
				throw new Exception("Something wrong with the pipeProxy?" + Environment.NewLine + e.Message);
			}
		}

    public static StopBits SelectedStopBits()
    {
			try
			{
				if (ServerPipe.pipeProxy == null)
				{
					pipeFactory = new ChannelFactory<IModuleTalker>(new NetNamedPipeBinding(), new EndpointAddress("net.pipe://localhost/" + ServerPipeEndPointName));
					pipeProxy = pipeFactory.CreateChannel();
				}
				// Same round trip as parity: SetSelectedStopBits sends the member name, which is
				// parsed back here.
				return (StopBits) Enum.Parse(typeof(StopBits), pipeProxy.GenericRequest("SelectedStopBits").ToString());
			}
			catch(Exception e)
			{
				throw new Exception("Something wrong with the pipeProxy?" + Environment.NewLine + e.Message);
			}
		}

    public static Handshake SelectedHandshake()
    {
			try
			{
				if (ServerPipe.pipeProxy == null)
				{
					pipeFactory = new ChannelFactory<IModuleTalker>(new NetNamedPipeBinding(), new EndpointAddress("net.pipe://localhost/" + ServerPipeEndPointName));
					pipeProxy = pipeFactory.CreateChannel();
				}
				// Same round trip for Handshake, matched by member name.
				return (Handshake) Enum.Parse(typeof(Handshake), pipeProxy.GenericRequest("SelectedHandshake").ToString());
			}
			catch(Exception e)
			{
				throw new Exception("Something wrong with the pipeProxy?" + Environment.NewLine + e.Message);
			}
		}

    /// <summary>
    /// The serial setters send lower-case keys and, like the other setters, hide every error, so a
    /// value that never reaches the server goes unnoticed by the caller.
    /// </summary>
    public static void SetSelectedComPort(string port)
    {
			try
			{
				if (ServerPipe.pipeProxy == null)
				{
					pipeFactory = new ChannelFactory<IModuleTalker>(new NetNamedPipeBinding(), new EndpointAddress("net.pipe://localhost/" + ServerPipeEndPointName));
					pipeProxy = pipeFactory.CreateChannel();
				}
				Convert.ToBoolean(pipeProxy.GenericCommandWithParams("setselectedcomport", port));
			}
			catch (Exception)
			{
			}
		}

    public static void SetSelectedBaudRate(Int32 baud)
    {
			try
			{
				if (ServerPipe.pipeProxy == null)
				{
					pipeFactory = new ChannelFactory<IModuleTalker>(new NetNamedPipeBinding(), new EndpointAddress("net.pipe://localhost/" + ServerPipeEndPointName));
					pipeProxy = pipeFactory.CreateChannel();
				}
				// The baud value is passed without ToString, unlike the enum setters, which send
				// member names.
				Convert.ToBoolean(pipeProxy.GenericCommandWithParams("setselectedbaudrate", baud));
			}
			catch (Exception)
			{
			}
		}

    public static void SetSelectedDataBits(Int32 dataBits)
    {
			try
			{
				if (ServerPipe.pipeProxy == null)
				{
					pipeFactory = new ChannelFactory<IModuleTalker>(new NetNamedPipeBinding(), new EndpointAddress("net.pipe://localhost/" + ServerPipeEndPointName));
					pipeProxy = pipeFactory.CreateChannel();
				}
				// Passed as a number, like the baud rate.
				Convert.ToBoolean(pipeProxy.GenericCommandWithParams("setselecteddatabits", dataBits));
			}
			catch (Exception)
			{
			}
		}

    public static void SetSelectedParity(Parity parity)
    {
			try
			{
				if (ServerPipe.pipeProxy == null)
				{
					pipeFactory = new ChannelFactory<IModuleTalker>(new NetNamedPipeBinding(), new EndpointAddress("net.pipe://localhost/" + ServerPipeEndPointName));
					pipeProxy = pipeFactory.CreateChannel();
				}
				// Sent as the member name so that SelectedParity can parse it back.
				Convert.ToBoolean(pipeProxy.GenericCommandWithParams("setselectedparity", parity.ToString()));
			}
			catch (Exception)
			{
			}
		}

    public static void SetSelectedStopBits(StopBits stopBits)
    {
			try
			{
				if (ServerPipe.pipeProxy == null)
				{
					pipeFactory = new ChannelFactory<IModuleTalker>(new NetNamedPipeBinding(), new EndpointAddress("net.pipe://localhost/" + ServerPipeEndPointName));
					pipeProxy = pipeFactory.CreateChannel();
				}
				// Sent by name, matching the parsing in SelectedStopBits.
				Convert.ToBoolean(pipeProxy.GenericCommandWithParams("setselectedstopbits", stopBits.ToString()));
			}
			catch (Exception)
			{
			}
		}

    public static void SetSelectedHandshake(Handshake handshake)
    {
			try
			{
				if (ServerPipe.pipeProxy == null)
				{
					pipeFactory = new ChannelFactory<IModuleTalker>(new NetNamedPipeBinding(), new EndpointAddress("net.pipe://localhost/" + ServerPipeEndPointName));
					pipeProxy = pipeFactory.CreateChannel();
				}
				// Sent by name, matching the parsing in SelectedHandshake.
				Convert.ToBoolean(pipeProxy.GenericCommandWithParams("setselectedhandshake", handshake.ToString()));
			}
			catch (Exception)
			{
			}
		}
		
		#endregion
	}
}
