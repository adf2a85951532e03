/*
 * Catches exceptions that reach the WPF dispatcher unhandled, appends each one with a timestamp to
 * a per-product log file in the shared error-log folder, shows it in a message window, and then
 * marks it handled so the application keeps running.
 */
using System;
using System.IO;
using System.Windows;
using System.Reflection;
using CommonLib.HelperCode;

namespace Module_ModuleInstaller
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Exceptions whose message is exactly this text are neither logged nor shown, but they
            // are still marked handled below.
            if (e.Exception.Message != "The operation completed successfully")
            {
                File.AppendAllText(Path.Combine(GlobalProperties.Instance.ErrorLogsPath, AssemblyInfoHelper.AssemblyProductRemote(Assembly.GetExecutingAssembly()) + " UnhandledException.log"), "=============" + Environment.NewLine + DateTime.Now.ToString() + Environment.NewLine + "=============" + Environment.NewLine + e.Exception.ToString());
                CommonWindows.WindowMessage wm = new CommonWindows.WindowMessage(string.Format("This message relates to an error which should have been anticipated and handled in a logical manner. Apparently, it wasn't...{0}{0}{1}{0}{0}{2}", Environment.NewLine, AssemblyInfoHelper.AssemblyProductRemote(Assembly.GetExecutingAssembly()) + ", v" + AssemblyInfoHelper.AssemblyVersionRemote(Assembly.GetExecutingAssembly()).ToString(), e.Exception), "UH-OH! The bozo who wrote this program didn't foresee this error!");
                wm.ShowDialog();
                
            }
            // Setting Handled stops WPF from ending the process once the dialog closes.
            e.Handled = true;
        }
    }
}
