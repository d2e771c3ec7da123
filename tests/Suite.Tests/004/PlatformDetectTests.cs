using System;
using System.IO;
using System.Reflection;
using PlatformDetection;
using Xunit;

namespace Suite.Tests.Platform
{
    public class PlatformDetectTests
    {
        static PlatformDetect Detect(string dataFile)
        {
            // The detector keeps the first WMI answer for the process; each case asks afresh.
            typeof(PlatformDetect).GetField("wmiObjectList", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Environment.SetEnvironmentVariable("WMI_STANDIN_DATA", dataFile);
            try
            {
                return new PlatformDetect();
            }
            finally
            {
                Environment.SetEnvironmentVariable("WMI_STANDIN_DATA", null);
            }
        }

        [Fact]
        public void AKnownDeviceIdGivesItsPlatformAndAnUnknownOneGivesUnknown()
        {
            var known = Detect(null);
            Assert.Equal(PlatformName.CoffeeLake, known.Platform);
            Assert.Equal(ProcessorName.CoffeeLake, known.Processor);
            Assert.True(known.IsXtuSupported);
            Assert.True(known.IsiGfxPresent);
            Assert.False(known.IsGt4Enable);

            string other = Path.GetTempFileName();
            File.WriteAllText(other, "<wmi><instance class='Win32_PnPEntity'><property name='DeviceID'>PCI\\VEN_8086&amp;DEV_1932&amp;REV_00\\3</property>"
                + "<property name='HardwareID'><value>PCI\\VEN_8086&amp;DEV_1932&amp;CC_038000</value></property></instance></wmi>");
            var unknown = Detect(other);
            Assert.Equal(PlatformName.Unknown, unknown.Platform);
            Assert.False(unknown.IsXtuSupported);
            Assert.True(unknown.IsGt4Enable);
            File.Delete(other);
        }
    }
}
