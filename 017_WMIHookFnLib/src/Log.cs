/*
 * Appends timestamped lines to a log file under the machine-wide application data folder, creating
 * the folder on first use and silently dropping any line whose write fails.
 */
using System;
using System.IO;

namespace WMIHookFnLib
{
    public static class Log
    {
        static string logPath = "\\PELRAVEL\\WMIHookFnLog.txt";

        public static void WriteLine(string content)
        {
            try
            {
                string dirUsers = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + logPath;

                if (!Directory.Exists(Path.GetDirectoryName(dirUsers)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(dirUsers));
                }

                // The true argument opens in append mode, so earlier lines are kept and the file
                // is created if absent.
                using (StreamWriter writer = new StreamWriter(dirUsers, true))
                {
                    // Prefix is UTC time of day only, with no date, such as "14:05:09 " before the
                    // content.
                    writer.WriteLine(DateTime.UtcNow.ToString("HH:mm:ss ") + content);
                    writer.Close();
                }
            }
            catch (Exception)
            { };

        }


    }
}
