/*
 * Starts the WPF application, first parsing the command line and then deciding whether the main
 * window needs a license check before it is shown. Unless the "requireslicense" argument says
 * otherwise, a process not yet marked licensed asks ServerPipe.CheckLicense, passing its process
 * id and product name, and only the reply "authenticated" lets the window open. Any other outcome
 * shows a message and shuts the application down. UI-thread exceptions are written to a
 * per-product log and shown in a dialog, then marked handled so the application keeps running.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.IO;
using System.Reflection;
using CommonLib.HelperCode;
using CommonWindows;
using ClientLib;

namespace Module_DataManager
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            bool requireLicense = true;

            AppDomain.CurrentDomain.UnhandledException += 
                new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            // Must run before the ArgumentPairs lookup below, which reads the parsed results.
            ComandLineArgs.ProcessComandLineArgs(Environment.GetCommandLineArgs());

            // The window is created before the license decision but is shown only on the paths
            // that pass it.
            WindowMain wm = new WindowMain();
            if (ComandLineArgs.ArgumentPairs.ContainsKey("requireslicense"))
            {
                // The value is lowercased, so "False" or "FALSE" also turn the check off, while
                // any other value keeps it on.
                if (ComandLineArgs.ArgumentPairs["requireslicense"].ToLowerInvariant() == "false")
                    requireLicense = false;
            }
            if (requireLicense)
            {
                if (License.IsValid == false)
                {
                    string licenseStatus = ServerPipe.CheckLicense(
                        new PidNamePair(System.Diagnostics.Process.GetCurrentProcess().Id, 
                            AssemblyInfoHelper.AssemblyProductRemote(Assembly.GetExecutingAssembly())));
                    // Any other reply, such as an error text from the server, is shown verbatim as
                    // the message to the user.
                    if (licenseStatus != "authenticated")
                    {
                        MessageBox.Show(licenseStatus);
                        Application.Current.Shutdown();
                        // Shutdown does not end this method, so the return keeps execution from
                        // reaching the Show calls below.
                        return;
                    }
                    License.IsValid = true;//performed an authenticated check
                }

                if (License.IsValid == true)
                {
                    wm.Show();
                    return;
                }
                else
                {
                    MessageBox.Show("Sorry, this program could not be authenticated");
                    Application.Current.Shutdown();
                    return;
                }
            }
            wm.Show();
        }

        /// <summary>
        /// Receives exceptions left unhandled on any thread and only reports their message; it does
        /// not mark them handled.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = e.ExceptionObject as Exception;
            MessageBox.Show(ex.Message, "Uncaught Thread Exception. Please report this to your supplier...", 
                MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // An exception whose message is exactly this text is neither logged nor shown, but is
            // still marked handled below.
            if (e.Exception.Message != "The operation completed successfully")
            {
                // Each entry is a timestamp framed by banner lines, followed by the full exception
                // text, appended to "<product> UnhandledException.log" under ErrorLogsPath.
                File.AppendAllText(Path.Combine(
                    GlobalProperties.Instance.ErrorLogsPath, AssemblyInfoHelper.AssemblyProductRemote(
                        Assembly.GetExecutingAssembly()) + " UnhandledException.log"),
                    "=============" + Environment.NewLine + DateTime.Now.ToString() + Environment.NewLine +
                        "=============" + Environment.NewLine + e.Exception.ToString());

                WindowMessage wm = new WindowMessage(
                    string.Format("This message relates to an error which should have been anticipated and handled in a logical manner. Apparently, it wasn't...{0}{0}{1}{0}{0}{2}",
                    Environment.NewLine,
                    AssemblyInfoHelper.AssemblyProductRemote(Assembly.GetExecutingAssembly()) + ", v" +
                        AssemblyInfoHelper.AssemblyVersionRemote(Assembly.GetExecutingAssembly()).ToString(),
                    e.Exception),
                    "UH-OH! The bozo who wrote this program didn't foresee this error!");

                wm.ShowDialog();
            }
            // Marking the exception handled stops WPF from ending the application, and this
            // applies to both branches.
            e.Handled = true;
        }
    }
}
