using System;
using System.IO;
using Xunit;

namespace Suite.Tests.WMIHookFn
{
    public class LogTests
    {
        [Fact]
        public void WriteLineAppendsToTheLogFile()
        {
            string file = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/PELRAVEL/WMIHookFnLog.txt";
            string marker = Guid.NewGuid().ToString();
            WMIHookFnLib.Log.WriteLine(marker);
            WMIHookFnLib.Log.WriteLine(marker + "b");
            string[] lines = File.ReadAllLines(file);
            Assert.EndsWith(" " + marker, lines[lines.Length - 2]);
            Assert.EndsWith(" " + marker + "b", lines[lines.Length - 1]);
        }
    }
}
