using System;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;

namespace OCFanKnobLibrary
{
    /// <summary>
    /// The knob's log, %ProgramData%\PELRAVEL\OCFanKnob\Log_yyMMdd.txt.
    /// </summary>
    public static class Log
    {
        private static string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\PELRAVEL\\OCFanKnob\\";
        private static string filePath = "Log_" + DateTime.UtcNow.ToString("yyMMdd", CultureInfo.InvariantCulture) + ".txt";

        public static void WriteLine(string content, string logFile = null,
                [CallerFilePath] string srcFile = "",
                [CallerMemberName] string memberName = "",
                [CallerLineNumber] int lineNum = 0)
        {
            // Any failure is swallowed, so the caller is never interrupted.
            try
            {
                Directory.CreateDirectory(folderPath);
                lock (folderPath)
                {
                    using (StreamWriter writer = new StreamWriter(folderPath + (logFile ?? filePath), true))
                    {
                        writer.WriteLine(DateTime.UtcNow.ToString("HH:mm:ss.fff ", CultureInfo.InvariantCulture)
                            + Path.GetFileName(srcFile) + ":" + memberName + ":" + lineNum + " " + content);
                    }
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Deletes the logs last written more than keepDays ago.
        /// </summary>
        public static void DeleteFile(int keepDays = 7)
        {
            try
            {
                if (!Directory.Exists(folderPath))
                    return;
                foreach (string file in Directory.GetFiles(folderPath, "Log_*.txt"))
                {
                    if (File.GetLastWriteTimeUtc(file) < DateTime.UtcNow.AddDays(-keepDays))
                        File.Delete(file);
                }
            }
            catch (Exception)
            { }
        }
    }
}
