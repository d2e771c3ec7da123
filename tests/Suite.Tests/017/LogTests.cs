using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Suite.Tests.WMIHookFn
{
    [Collection("WMIHookFn log")]
    public class LogTests
    {
        public static readonly string LogFile = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/PELRAVEL/WMIHookFnLog.txt";

        public static long Mark() => File.Exists(LogFile) ? new FileInfo(LogFile).Length : 0;

        /// <summary>The log's lines written since the mark, without their time stamps.</summary>
        public static string[] Since(long mark)
        {
            using (var stream = new FileStream(LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                stream.Position = mark;
                return new StreamReader(stream).ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(line => line.TrimEnd('\r').Substring(9)).ToArray();
            }
        }

        [Fact]
        public void WriteLineAppendsToTheLogFile()
        {
            long mark = Mark();
            WMIHookFnLib.Log.WriteLine("first");
            WMIHookFnLib.Log.WriteLine("second");
            Assert.Equal(new[] { "first", "second" }, Since(mark));
        }
    }
}
