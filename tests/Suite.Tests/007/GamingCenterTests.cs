using System;
using System.Collections;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Threading;
using GamingCenter.AudioEffect.APIs;
using GamingCenter.CtrlEZSWAP.Features.GameList;
using GamingCenter.CtrlSystemMonitor;
using Xunit;

namespace Suite.Tests.GamingCenter007
{
    public class GamingCenterTests
    {
        static readonly Assembly App = typeof(GPUInfo).Assembly;

        static object Call(string type, string method, params object[] args)
        {
            return App.GetType("GamingCenter.CtrlInternetSharing." + type).GetMethod(method, BindingFlags.Public | BindingFlags.Static).Invoke(null, args);
        }

        [Fact]
        public void TheHdrCurveMapsEachColourChannelOfAPixelInPlace()
        {
            Type hdr = App.GetType("ScenaMax.AdjustHdr");
            Func<string, MethodInfo> method = name => hdr.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static);
            hdr.GetMethods(BindingFlags.NonPublic | BindingFlags.Static).Single(m => m.Name == "InitHdr" && m.GetParameters().Length == 0).Invoke(null, null);
            byte[] buffer = Enumerable.Range(0, 32 * 8).SelectMany(pixel => new byte[] { 10, 200, 60, 255 }).ToArray();
            var args = new object[] { buffer, 32, 8 };
            method("HdrToBuffer").Invoke(null, args);
            var table = new object[] { new byte[256] };
            method("GetBufferedTable").Invoke(null, table);
            byte[] curve = (byte[])table[0];
            Assert.Equal(new byte[] { curve[10], curve[200], curve[60], 255 }, ((byte[])args[0]).Take(4));
        }

        [Fact]
        public void NetshAnswersAreReadAndArgumentsQuoted()
        {
            string setup = "The hosted network mode has been set to allow.\r\n" +
                "The SSID of the hosted network has been successfully changed.\r\n" +
                "The user key passphrase of the hosted network has been successfully changed.\r\n\r\n";
            Assert.True((bool)Call("NetshCommand", "CheckHotspotEnable", setup + "The hosted network started.\r\n"));
            Assert.False((bool)Call("NetshCommand", "CheckHotspotEnable", setup + "The hosted network couldn't be started.\r\n"));
            Assert.False((bool)Call("NetshCommand", "CheckHotspotEnable", "The hosted network started.\r\n"));
            Assert.True((bool)Call("NetshCommand", "CheckHotspotDisable", "The hosted network stopped.\r\n"));
            Assert.Equal("netsh wlan set hostednetwork mode=allow ssid=\"My Net\" key=\"a b&c\"",
                Call("NetshCommand", "GetSetupCmd", "My \"Net\"", "a b&c"));
        }

        [Fact]
        public void SharingKeyIsStoredEncryptedAndReadBack()
        {
            Call("InternetSharingSetting", "Save", "GameNet", "secret-key-1", "Ethernet");
            var args = new object[] { "", "" };
            Type setting = App.GetType("GamingCenter.CtrlInternetSharing.InternetSharingSetting");
            Assert.Equal("secret-key-1", setting.GetMethod("GetPassword").Invoke(null, args));
            Assert.Equal(new object[] { "GameNet", "Ethernet" }, args);
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Gaming Center");
            Assert.DoesNotContain("secret-key-1", File.ReadAllText(Path.Combine(folder, "internetSharingSetting.xml")));
        }

        [Fact]
        public void CustomGamesAreSavedAndDeleted()
        {
            string exe = Path.Combine(Path.GetTempPath(), "MyGame", "game.exe");
            new Support().SaveCustomGameList("My Game", Path.GetDirectoryName(exe), "game.exe");
            Assert.Equal("My Game", Support.CustomGameDictionary[exe]);
            Assert.True(Support.GameDictionary.ContainsValue("My Game") && Support.haveGameSupported());
            Assert.False(Support.haveSupportGameExist);
            Assert.Contains("My Game", File.ReadAllText(Support.CustomListFile));

            new Support().DeleteCustomProfileFromList("My Game", Path.GetDirectoryName(exe), "game.exe");
            Assert.Empty(Support.CustomGameDictionary);
            Assert.DoesNotContain("My Game", File.ReadAllText(Support.CustomListFile));
        }

        [Fact]
        public void LauncherShortcutsAreSavedAndTheMissingOnesDropped()
        {
            Type setting = App.GetType("GamingCenter.Utility.UtilitySetting");
            string exe = typeof(GPUInfo).Assembly.Location, gone = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".exe");
            setting.GetMethod("Save").Invoke(null, new object[] { new System.Collections.Generic.List<string> { exe, gone } });
            Assert.Equal(new[] { exe }, setting.GetMethod("Load").Invoke(null, null));
        }

        [Fact]
        public void GpuLoadIsReadFromTheGpuCoreSensor()
        {
            OCFanKnobLibrary.NvApiLib.Gpu.Utilization = 64;
            var gpu = new GPUInfo();
            gpu.Init();
            Assert.Equal(64, gpu.GetValue());
            gpu.Close();
        }

        [Fact]
        public void TheStartFindsItsWindowAndTheShippedVersionAsksTheUpdateServer()
        {
            // App.xaml's relative StartupUri "GamingCenterWindow.xaml" resolves at the resources' root.
            using (var reader = new ResourceReader(App.GetManifestResourceStream("GamingCenter.g.resources")))
                Assert.Contains("gamingcenterwindow.baml", reader.Cast<DictionaryEntry>().Select(entry => (string)entry.Key));

            using (var server = new AutoUpdate.UpdateServer())
            {
                string root = Path.Combine(Path.GetTempPath(), "gc-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(root);
                File.Copy(Path.Combine(Path.GetDirectoryName(App.Location), "Versions.xml"), Path.Combine(root, "Versions.xml"));
                server.Files["Versions.xml"] = Encoding.UTF8.GetBytes("<Apps><App name=\"GamingCenter\" arch=\"x64\" version=\"9.0.0.0\"/></Apps>");
                Environment.SetEnvironmentVariable("GAMINGCENTER_UPDATE_SERVER", server.Address.TrimEnd('/'));
                var announced = new ManualResetEventSlim();
                var update = new AutoUpdateLibrary.AutoUpdate(root) { OnAppDownloadAvailable = (s, e) => announced.Set() };
                update.CheckDownloadAvailableAsync();
                Assert.True(announced.Wait(10000));
                Directory.Delete(root, true);
            }
        }

        /// <summary>Runs what is posted to it when the test asks, on the test's thread.</summary>
        sealed class QueueContext : SynchronizationContext
        {
            public readonly BlockingCollection<Action> Posted = new BlockingCollection<Action>();
            public override void Post(SendOrPostCallback callback, object state) => Posted.Add(() => callback(state));
        }

        [Fact]
        public void AudioProfileChangesArriveOnTheThreadThatMadeTheClient()
        {
            string profile = "Music";
            Func<NamedPipeServerStream> listen = () => new NamedPipeServerStream("pelravelNahimicHelperPipe", PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances);
            var next = listen();
            var server = new Thread(() =>
            {
                while (true)
                {
                    // The next instance listens before this one closes, so no request finds the pipe gone.
                    next.WaitForConnection();
                    using (var pipe = next)
                    {
                        next = listen();
                        var request = new byte[256];
                        string method = Encoding.UTF8.GetString(request, 0, pipe.Read(request, 0, request.Length));
                        string answer = method == "GetCurrentProfile" ? profile : method == "GetAllNahimicProfiles" ? "Music,Movie" : method == "GetIsSupport" ? "True" : "False";
                        byte[] bytes = Encoding.UTF8.GetBytes(answer);
                        pipe.Write(bytes, 0, bytes.Length);
                    }
                }
            }) { IsBackground = true };
            server.Start();

            var context = new QueueContext();
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                var client = new NahimicAPIs();
                Assert.True(NahimicAPIs.isSupport);
                int handledOn = 0;
                object changed = null;
                client.OnProfileChangedEvent += (s, e) => { changed = s; handledOn = Thread.CurrentThread.ManagedThreadId; };
                profile = "Movie";
                Assert.True(context.Posted.TryTake(out Action raise, 10000));
                Assert.Null(changed);
                raise();
                Assert.Equal(("Movie", Thread.CurrentThread.ManagedThreadId), (changed, handledOn));
                client.StopMonitoringNahimicNotifier();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(null);
            }
        }
    }
}