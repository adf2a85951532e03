/*
 * Starts the module. It processes the command line and then asks ServerPipe to check the licence
 * for this process id and product name. WindowMain opens only if the reply is exactly
 * "authenticated"; any other reply is shown to the user and the application shuts down. Unhandled
 * UI-thread exceptions are appended to a per-product log file and shown in a WindowMessage, and
 * the application keeps running.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Reflection;
using CommonLib.HelperCode;
using System.IO;
using CommonWindows;
using ClientLib;

namespace Module_FarmImportExport
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            ComandLineArgs.ProcessComandLineArgs(Environment.GetCommandLineArgs());

            // the program starts only once the server has authenticated its licence
            string response = ServerPipe.CheckLicense(new PidNamePair(Process.GetCurrentProcess().Id, AssemblyInfoHelper.AssemblyProductRemote(Assembly.GetExecutingAssembly())));
            // The comparison is exact and case-sensitive, so any other text, including an empty
            // one, is treated as a refusal and shown as is.
            if (response != "authenticated")
            {
                MessageBox.Show(response);
                Application.Current.Shutdown();
                // Shutdown does not end this method, so without the return WindowMain would still
                // be created and shown.
                return;
            }

            WindowMain mainWindow = new WindowMain();
            mainWindow.Show();
        }

        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // An exception with exactly this message is neither logged nor shown, but it is still
            // marked handled below.
            if (e.Exception.Message != "The operation completed successfully")
            {
                // AppendAllText creates this file the first time and adds to it after that.
                string logFilePath = Path.Combine(GlobalProperties.Instance.ErrorLogsPath, AssemblyInfoHelper.AssemblyProductRemote(Assembly.GetExecutingAssembly()) + " UnhandledException.log");

                File.AppendAllText
                (
                    logFilePath,
                    "=============" + Environment.NewLine +
                    DateTime.Now.ToString() + Environment.NewLine +
                    "=============" + Environment.NewLine +
                    e.Exception.ToString()
                );

                // {0} is a newline, so the text reads: intro, blank line, "product, vX.Y", blank
                // line, then the full exception including its stack trace.
                string message = string.Format(@"This message relates to an error which should have been anticipated and handled in a logical manner. Apparently, it wasn't...{0}{0}{1}{0}{0}{2}", Environment.NewLine, AssemblyInfoHelper.AssemblyProductRemote(Assembly.GetExecutingAssembly()) + ", v" + AssemblyInfoHelper.AssemblyVersionRemote(Assembly.GetExecutingAssembly()), e.Exception);

                WindowMessage winMessage = new WindowMessage(message, "UH-OH! The bozo who wrote this program didn't foresee this error!");
                winMessage.ShowDialog();
            }
            // Marking every dispatcher exception handled stops WPF from ending the application
            // after it.
            e.Handled = true;
        }
    }
}
