using System;
using System.Linq;
using System.Text;
using LEDBarLibrary;
using Xunit;

namespace Suite.Tests.LEDBar
{
    public class LEDBarTests
    {
        [Fact]
        public void ModesAndCommandsConvertBothWays()
        {
            // The panels store a static colour as 1 and a saved user profile as UserDefine.
            Assert.Equal(LEDBarMsg.Mode.Static, (LEDBarMsg.Mode)1);
            Assert.Equal(LEDBarMsg.Mode.User, LEDBarMsg.Mode.UserDefine);
            Assert.Equal(LEDBarMsg.CmdType.RGB_Marquee, LEDBarMsg.Convert(LEDBarMsg.Mode.Wave));
            Assert.Equal(LEDBarMsg.CmdType.WaterDrop, LEDBarMsg.Convert(LEDBarMsg.Mode.Stack));
            Assert.Equal(LEDBarMsg.CmdType.Breath, LEDBarMsg.Convert(LEDBarMsg.Mode.Breathing));
            Assert.Equal(LEDBarMsg.CmdType.LEDBarTurnOff, LEDBarMsg.Convert(LEDBarMsg.Mode.OFF));
            Assert.Equal(LEDBarMsg.CmdType.None, LEDBarMsg.Convert(LEDBarMsg.Mode.Glint));
            Assert.Equal(LEDBarMsg.Mode.RGB_Marquee, LEDBarMsg.Convert(LEDBarMsg.CmdType.RGB_Marquee));
            Assert.Equal(LEDBarMsg.Mode.None, LEDBarMsg.Convert(LEDBarMsg.CmdType.S3ModeEnable));
        }

        [Fact]
        public void ARemoteMessageKeepsWhatItMarksUnchanged()
        {
            Type package = typeof(LEDBarMsg).Assembly.GetType("LEDBarLibrary.LEDRemote.Message.Package");
            int Parse(string message) => (int)package.GetMethod("AnalysisMessage_TCP").Invoke(null, new object[] { Encoding.UTF8.GetBytes(message) });
            string Field(string name) => (string)package.GetField(name).GetValue(null);

            Assert.Equal(0x08, Parse("8\nphone-1\n1\n0\n3\n#FF0000\n2\n1\n12"));
            Assert.Equal(0x09, Parse("9\n@FF\n@FF\n@FF\n7\n@FF\n@FF\n@FF\n@FF"));
            Assert.Equal(("phone-1", "7", "#FF0000", "12"), (Field("deviceID"), Field("RemoteLEDMode"), Field("RemoteLEDColor"), Field("LEDNumber")));
            Assert.Equal(0, Parse("8\nshort"));
        }

        [Fact]
        public void TheDisplayAdaptersVendorIdsComeFromWmi()
        {
            Assert.Equal(new[] { "10DE" }, CheckVGAList.GetWMI().Select(v => v.VID));
        }
    }
}
