/*
 * Starts a single-instance Windows Forms app that shows MessageForm, after setting invariant
 * culture, hooking assembly and resource events to a log, and clearing old logs. AppendLogFile and
 * DeleteLogFile share the static logPath under the common application data folder. MyClass, built
 * during static initialization, empties that log and writes its first line by the time Main reads
 * _myclass.
 */
using System;
using System.Windows.Forms;

using System.Threading;
using System.Reflection;
using OCFanKnobLibrary;

namespace OCFanKnobController
{
    static class Program
    {
        /// <summary>
        /// Static field initializers run in text order, so this runs first and MyClass's
        /// constructor sees logPath still null.
        /// </summary>
        static MyClass _myclass = new MyClass();
        static string logPath = @"\PELRAVEL\OCFanKnob\Log_mKnob.txt";
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Thread.Sleep(1000);
            // Reading _myclass guarantees the static initializers, and so MyClass's log reset,
            // have run by this point; the ToString result is unused.
            _myclass.ToString();
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = System.Globalization.CultureInfo.InvariantCulture;
            // Both resolve handlers only log the request and hand back the asking assembly rather
            // than locating the missing one.
            AppDomain.CurrentDomain.ResourceResolve += (sender, e) =>
            {
                AppendLogFile("ResourceResolve: " + e.Name);
                return e.RequestingAssembly;
            };
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
            {
                AppendLogFile("AssemblyResolve: " + e.Name);
                return e.RequestingAssembly;
            };
            AppDomain.CurrentDomain.AssemblyLoad += (sender, e) =>
            {
                AppendLogFile("AssemblyLoad: " + e.LoadedAssembly.FullName);
                var aq = e.LoadedAssembly;
            };

            AppendLogFile(System.Globalization.CultureInfo.CurrentCulture.Name);
            
            bool createdNew = true;
            // The mutex is named after this assembly, so a second copy sees createdNew false and
            // exits before any form appears.
            Mutex mutex = new Mutex(true, Assembly.GetExecutingAssembly().GetName().Name, out createdNew);
            if (!createdNew)
            {
                return;
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            try
            {
                // Failures while clearing old logs are swallowed so startup still reaches the
                // form.
                Log.DeleteFile(7);
                if (System.IO.File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\PELRAVEL\OCFanKnob\Log_NVAPI.txt"))
                {
                    System.IO.File.Delete(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\PELRAVEL\OCFanKnob\Log_NVAPI.txt");
                }
            }
            catch (Exception ex)
            { }
            Application.Run(new MessageForm());
            // Keeps the mutex reachable until the form closes; otherwise it could be finalized
            // early, closing its handle and freeing the name for another copy.
            GC.KeepAlive(mutex);
        }
        public static void AppendLogFile(string content)
        {
            try
            {
                // logPath is null when MyClass calls in during static initialization, so the
                // default path is restored here.
                if (logPath == null)
                {
                    logPath = @"\PELRAVEL\OCFanKnob\Log_mKnob.txt";
                }
                string savePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + logPath;
                if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(savePath)))
                {
                    System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(savePath));
                }
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(savePath, true))
                {
                    // Appends one line per call, prefixed with UTC time, e.g. "14:05:09 " then the
                    // content; any IO error is ignored.
                    sw.WriteLine(DateTime.UtcNow.ToString("HH:mm:ss ", System.Globalization.CultureInfo.InvariantCulture) + content);
                    sw.Close();
                }
            }
            catch (Exception ex)
            { }
        }
        public static void DeleteLogFile()
        {
            try
            {
                if (logPath == null)
                {
                    logPath = @"\PELRAVEL\OCFanKnob\Log_mKnob.txt";
                }
                string savePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + logPath;
                if (System.IO.File.Exists(savePath))
                {
                    System.IO.File.Delete(savePath);
                }
            }
            catch (Exception ex)
            { }
        }
    }

    /// <summary>
    /// Its constructor throws and catches at once, deleting the mKnob log and then writing the
    /// caught stack trace as its first entry.
    /// </summary>
    public class MyClass
    {
        public MyClass()
        {
            try
            {
                throw new NotImplementedException();
            }
            catch (Exception ex)
            {
                Program.DeleteLogFile();
                Program.AppendLogFile("MyClass thow NotImplementedException: " + ex.StackTrace);
            }
        }
    }
}
