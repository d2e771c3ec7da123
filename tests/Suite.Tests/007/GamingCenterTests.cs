using System;
using System.IO;
using System.Reflection;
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
    }
}
