using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Suite.Tests.WMIHookFn;
using WMIHookFnLib;
using WMIHookFnNotifier;
using Xunit;

namespace Suite.Tests.Notifier
{
    [Collection("WMIHookFn log")]
    public class NotifierTests
    {
        static readonly string ExeFolder = Path.GetDirectoryName(typeof(MainForm).Assembly.Location);

        static Process Start(string folder, string arguments) =>
            Process.Start(new ProcessStartInfo("mono", Path.Combine(folder, "WMIHookFnNotifier.exe") + " " + arguments) { UseShellExecute = false, WorkingDirectory = folder });

        static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++) Thread.Sleep(50);
            return condition();
        }

        [Fact]
        public void WithoutArgumentsTheElevatedLauncherStartsGamingCenterFromItsFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "notifier-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            foreach (string file in new[] { "WMIHookFnNotifier.exe", "WMIHookFnLib.dll" })
                File.Copy(Path.Combine(ExeFolder, file), Path.Combine(folder, file));
            var options = new CompilerParameters { GenerateExecutable = true, OutputAssembly = Path.Combine(folder, "GamingCenter.exe") };
            var result = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(options,
                "class P { static void Main() { System.IO.File.WriteAllText(System.AppDomain.CurrentDomain.BaseDirectory + \"started\", \"\"); } }");
            Assert.Empty(result.Errors);

            Assert.True(Start(folder, "").WaitForExit(20000));
            Assert.True(WaitFor(() => File.Exists(Path.Combine(folder, "started"))));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void TheFirstCopyHandlesItsEventInAHiddenWindowAndABadArgumentBecomesMinusOne()
        {
            long mark = LogTests.Mark();
            using (Process first = Start(ExeFolder, "49 x"))
            {
                try
                {
                    Assert.True(WaitFor(() => LogTests.Since(mark).Contains("ServiceEvent 49 -1")));
                    Assert.False(first.HasExited);
                }
                finally { first.Kill(); }
            }
        }

        [Fact]
        public void AForwardedEventReachesTheNotifierAndClosingReleasesIt()
        {
            long mark = LogTests.Mark();
            UiThread.Run(() =>
            {
                var form = new MainForm(-1, -1);
                form.Show();
                Assert.False(form.Visible);
                var message = Message.Create(form.Handle, (int)WndMsg.WM_SERVICE_CALL_EVENT, (IntPtr)WMIHookSrvCallEventType.CHARGER_STATUS_NOTIFY, (IntPtr)1);
                typeof(MainForm).GetMethod("DefWndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { message });
                form.Close();
            });

            string[] lines = LogTests.Since(mark);
            Assert.Equal(new[] { "ServiceEvent -1 -1", "ServiceEvent -1 has no handler", "ServiceEvent 18 1" }, lines.Take(3));
            Assert.Contains("ServiceEventNotifier closed", lines);
            Assert.Equal(WMIHookFnType.Charger, ServiceEventNotifier.ToFnType(WMIHookSrvCallEventType.CHARGER_STATUS_NOTIFY));
            Assert.Equal(WMIHookFnType.Touch, ServiceEventNotifier.ToFnType(WMIHookSrvCallEventType.TOUCH_STATUS_SEND));
        }
    }
}
