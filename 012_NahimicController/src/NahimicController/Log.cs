using System;
using System.Globalization;
using System.Runtime.CompilerServices;
namespace NahimicController
{
    public static class Log
    {
        private static string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\PELRAVEL\\NahimicController\\";
        private static string filePath = "Log_" + DateTime.UtcNow.ToString("yyMMdd", CultureInfo.InvariantCulture) + ".txt";

        public static void WriteLine(string content, string logFile = null ,
                [CallerFilePath] string srcFile = "",
                [CallerMemberName] string memberName = "",
                [CallerLineNumber] int lineNum = 0)
        {
        }

        public static void DeleteFile(int keepDays = 7)
        {
        }

    }
}
