using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using DalteVel;
using Xunit;
using Keys = System.Windows.Forms.Keys;

namespace Suite.Tests.Hotkey
{
    public class HotkeyTests
    {
        [Fact]
        public void IniFilesAreWrittenReadAndCleared()
        {
            var ini = new IniProcessor();
            string file = @"Hotkey\Test-" + Guid.NewGuid().ToString("N") + ".cfg";
            ini.setKeyValue("HK1", "Hotkey", "Ctrl + F1", file);
            ini.setKeyValue("HK1", "Count", "2", file);
            ini.setKeyValue("HK2", "Hotkey", "Alt + 5", file);
            Assert.Equal(("Ctrl + F1", "2", "Alt + 5"), (ini.getKeyValue("hk1", "HOTKEY", file), ini.getKeyValue("HK1", "Count", file), ini.getKeyValue("HK2", "Hotkey", file)));
            ini.setKeyValue("HK1", "Hotkey", null, file);
            Assert.Equal("none", ini.getKeyValue("HK1", "Hotkey", "none", file));
            ini.setKeyValue("HK2", null, null, file);
            Assert.Equal("", ini.getKeyValue("HK2", "Hotkey", file));

            string script = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".Q");
            File.WriteAllText(script, "[General]\r\nEnable=0\r\n\r\n[Script]\r\nDelay 5\r\n");
            Type iniFile = typeof(IniProcessor).Assembly.GetType("DalteVel.INIFile");
            iniFile.GetMethod("Write").Invoke(Activator.CreateInstance(iniFile, script), new object[] { "General", "Enable", "1" });
            Assert.Equal(new[] { "[General]", "Enable=1", "", "[Script]", "Delay 5" }, File.ReadAllLines(script));
        }

        [Fact]
        public void ASmartHotkeyGivesUpAtOnceWhenItsHelperProgramIsNotInstalled()
        {
            object center = Activator.CreateInstance(typeof(IniProcessor).Assembly.GetType("DalteVel.KeyboardCenter"), true);
            foreach (string check in new[] { "Check_CommandCenter_Running", "Check_LiveUpdate_Running", "Check_Fastboot_Running" })
            {
                MethodInfo method = center.GetType().GetMethod(check, BindingFlags.NonPublic | BindingFlags.Instance);
                Task<object> running = Task.Run(() => method.Invoke(center, null));
                Assert.True(running.Wait(10000), check + " still waits");
                Assert.False((bool)running.Result);
            }
        }

        [Fact]
        public void AScriptIsReadIntoStepsAndPlaysAsItsCycleSays()
        {
            string file = Path.Combine(Path.GetTempPath(), "Jump.Q");
            File.WriteAllText(file, "[General]\r\nID=0\r\nEnable=1\r\nDescription=jump\r\nStartKey=Ctrl + J\r\nStopKey=Ctrl + K\r\n\r\n"
                + "[Cycle]\r\nType=frequency\r\nValue=3\r\n\r\n[Script]\r\nKey Down \"Space\"\r\nDelay 50\r\nKey Up \"Space\"\r\nMouseLeft Down (10, 20)\r\n");
            DataCenter.Stript script = MacroPlayer.ReadScript(file);
            Assert.Equal(("Jump", "Ctrl + J", "Ctrl + K", true), (script.FileName, script.StartKey, script.StopKey, script.IsSelected));
            Assert.Equal(new[] { "Key", "Delay", "Key", "MouseLeft" }, script.Step.Select(s => s.Type));
            Assert.Equal((Keys.Space, "Up", 50.0, 20), (script.Step[2].KeyCode, script.Step[2].Action, script.Step[1].DT, script.Step[3].Y));

            Assert.True(MacroPlayer.PlayAgain(script.Cycle, 2, TimeSpan.Zero, false));
            Assert.False(MacroPlayer.PlayAgain(script.Cycle, 3, TimeSpan.Zero, false));
            var interval = new DataCenter.StriptCycle { Type = DataCenter.CycleType.interval, millisecond = 1000 };
            Assert.True(MacroPlayer.PlayAgain(interval, 9, TimeSpan.FromMilliseconds(999), false));
            Assert.False(MacroPlayer.PlayAgain(interval, 1, TimeSpan.FromMilliseconds(1000), false));
            Assert.False(MacroPlayer.PlayAgain(new DataCenter.StriptCycle { Type = DataCenter.CycleType.termination }, 50, TimeSpan.FromHours(1), true));

            // The editor shows an interval script's hours, minutes and seconds, and saves them back.
            File.WriteAllText(file, "[Cycle]\r\nType=interval\r\nValue=3723000\r\n");
            DataCenter.StriptCycle read = MacroPlayer.ReadScript(file).Cycle;
            Assert.Equal((1, 2, 3, 3723000), (read.Hour, read.Minute, read.Second, read.millisecond));
        }
    }
}
