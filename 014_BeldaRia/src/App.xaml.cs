/*
 * Installs a last-chance handler for exceptions raised on the UI dispatcher. When no debugger is
 * attached, it marks the exception handled, writes its message, stack trace and inner exception
 * with a timestamp to a log file in the TEMP folder, and shuts the application down.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Threading;

namespace BeldaRia
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            this.DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(App_DispatcherUnhandledException);
            
        }

        void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // With a debugger attached the exception is left unhandled, so it still breaks into
            // the debugger.
            if (!System.Diagnostics.Debugger.IsAttached)
            {
                e.Handled = true;
                string s = e.Exception.Message +
                    "\r\nStackTrace:\r\n" + e.Exception.StackTrace +
                    "\r\nInnerException:\r\n" + e.Exception.InnerException;
                string filepath = System.Environment.GetEnvironmentVariable("TEMP");
                if (!filepath.EndsWith("\\"))
                {
                    filepath = filepath + "\\";
                }

                // File.CreateText replaces any earlier log, so only the most recent error is kept.
                StreamWriter sw = File.CreateText(filepath + "register_error_log.txt");
                try
                {
                    string error = string.Format("{0:G}:\r\n {1}.", System.DateTime.Now, s);
                    sw.WriteLine(error);


                }
                finally
                {
                    sw.Close();
                    Shutdown();
                }
            }

        }
    }
}
