/*
 * Starts the application: it reads the command line, optionally checks the license through a
 * server pipe, and shows the main window or shuts down. Unhandled dispatcher exceptions are
 * appended to a per-product log file and shown in a message window. The application is then kept
 * running.
 */
using System;
using System.Windows;
using System.Reflection;
using System.Diagnostics;
using CommonLib.HelperCode;
using System.IO;
using CommonWindows;
using ClientLib;

namespace Module_Compare
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            bool bRequireLicense = true;
            // Parsing must happen before ArgumentPairs is read below.
            ComandLineArgs.ProcessComandLineArgs(Environment.GetCommandLineArgs());
            WindowMain windowMain = new WindowMain();

            // override the default setting, if this is commanded
            if(ComandLineArgs.ArgumentPairs.ContainsKey("requireslicense") == true)
            {
                // Only the value "false", in any letter case, turns the check off. For example,
                // "FALSE" gives false, while "no" or a missing key keeps the license required.
                if(ComandLineArgs.ArgumentPairs["requireslicense"].ToLowerInvariant() == "false") // "True" or "False"
                {
                    bRequireLicense = false;
                }
            }

            if (bRequireLicense == true)
            {
                if (License.IsValid == false)
                {
                    // The request carries this process's id and the product name. Only the exact
                    // reply "authenticated" counts as success.
                    string response = ClientLib.ServerPipe.CheckLicense(new PidNamePair(Process.GetCurrentProcess().Id, AssemblyInfoHelper.AssemblyProductRemote(Assembly.GetExecutingAssembly())));
                    if (response != "authenticated")
                    {
                        // Any other reply is shown to the user as-is. The return keeps the main
                        // window from being shown after shutdown is requested.
                        MessageBox.Show(response);
                        Application.Current.Shutdown();
                        return;
                    }
                    else
                    {
                        License.IsValid = true;
                    }
                }

                if (License.IsValid == true)
                {
                    windowMain.Show();
                    return;
                }
                else
                {
                    MessageBox.Show("Sorry, this program could not be authenticated");
                    Application.Current.Shutdown();
                    return;
                }
            }
            else
            {
                windowMain.Show();
            }
        }

        

        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            if(e.Exception.Message != "The operation completed successfully")
            {
                // AppendAllText creates the log file if it is absent. Each entry is a timestamp
                // between separator lines, followed by the full exception text.
                File.AppendAllText(
                    Path.Combine(GlobalProperties.Instance.ErrorLogsPath, AssemblyInfoHelper.AssemblyProductRemote(Assembly.GetExecutingAssembly()) +" UnhandledException.log"),
                    "=============" + Environment.NewLine + DateTime.Now.ToString() + Environment.NewLine + "=============" + Environment.NewLine + e.Exception.ToString());

                WindowMessage wMsg = new WindowMessage(string.Format("This message relates to an error which should have been anticipated and handled in a logical manner. Apparently, it wasn't...{0}{0}{1}{0}{0}{2}", Environment.NewLine, AssemblyInfoHelper.AssemblyProductRemote(Assembly.GetExecutingAssembly()) + ", v" + AssemblyInfoHelper.AssemblyVersionRemote(Assembly.GetExecutingAssembly()).ToString(), e.Exception), "UH-OH! The bozo who wrote this program didn't foresee this error!");
                wMsg.ShowDialog();
            }
            // This is set for every exception, including the skipped message above, so the
            // dispatcher does not end the application.
            e.Handled = true;
        }
    }
}
