using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BravaRex.Common;
using BravaRex.HardwareServices;
using TuningDriver;
using Xunit;

namespace Suite.Tests.HardwareServices
{
    public class HardwareServicesTests
    {
        readonly TuningDriverStandIn driver = new TuningDriverStandIn();

        [Fact]
        public void MsrAndCpuidAreReadAndWrittenOnOneCoreAndOnSeveral()
        {
            var msr = new MsrService(driver);
            Assert.Equal("2.0.0.0", msr.Version);
            Assert.Equal(0x756E6547u, msr.ReadCpuInfo(0)[1]); // "Genu"
            Assert.Equal(0x2D2D2F31UL, msr.ReadRawMsr(0x1AD));

            Assert.Equal(0u, msr.WriteRawMsr(0x199, 0x2800));
            Assert.Equal(0x2800UL, msr.ReadRawMsr(0x199));
            Assert.Equal(0u, msr.WriteRawMultiCoreMsr(0x199, 0b1010, 0xFF00, 0x2A00));
            var read = msr.ReadRawMultiCoreMsr(StructSerializer.RawSerialize(new MsrMultiCoreRead { Address = 0x199, Affinity = 0xF }));
            Assert.Equal(new ulong[] { 0x2800, 0x2A00, 0x2400, 0x2A00 }, read.MsrData[0].Take(4));

            Assert.Equal(2, msr.ReadPerCoreCpuInfo(0xF, 1, 0).CpuInfo[2].CpuInfo1 >> 24);
            Assert.Throws<DriverAccessException>(() => msr.ReadRawMsr(0x1234));
        }

        [Fact]
        public void TheMailboxAnswersReadsAndWritesAndReportsCompletionCodes()
        {
            var mailbox = new OcMailboxService(driver, new MsrService(driver));
            Assert.Equal(0x31u, mailbox.ReadMailbox(0x10, 0, 0));
            Assert.Equal(0u, mailbox.WriteMailbox(0x33, 0x11, 0, 0));
            Assert.Equal(0x33u, mailbox.ReadMailbox(0x10, 0, 0));
            Assert.Empty(driver.GraphicsNotifications);

            Assert.Equal(0u, mailbox.WriteMailbox(0x16, 0x11, 1, 0));
            Assert.Single(driver.GraphicsNotifications);
            Assert.Equal(0u, mailbox.WriteMailbox(0x3F, 0x1B, 0, 0));
            Assert.Equal(0x20u, mailbox.ReadMailbox(0x1A, 0, 0));

            Assert.Equal(0u, mailbox.WriteMultiCoreMailbox(0x20, 0x11, 2, 0, 0xF));
            Assert.Equal(0x20u, mailbox.ReadMultiCoreMailbox(0x10, 2, 0, 0xF));
            Assert.Throws<DriverAccessException>(() => mailbox.ReadMultiCoreMailbox(0x10, 9, 0, 0xF));

            Assert.Equal(1u, mailbox.ReadMailboxForCompletionCode(0x30, 0, 0));
            Assert.Equal(2u, mailbox.WriteMailbox(0x10, 0x11, 9, 0));
        }

        [Fact]
        public void HpetRegistersAreReadAndWrittenAtTheBaseFromWmi()
        {
            var hpet = new HpetHardwareService(driver);
            Assert.Equal(0u, hpet.WriteHpetOffset(HpetOffset.HPET_GENERAL_CONFIGURATION, 1, 4));
            Assert.Equal(1UL, BitConverter.ToUInt64(hpet.ReadHpetOffset(HpetOffset.HPET_GENERAL_CONFIGURATION, 8), 0));
            Assert.Equal(1UL, driver.Hpet[0xFED00010]);
            ulong first = BitConverter.ToUInt64(hpet.ReadHpetOffset(HpetOffset.HPET_MAIN_CTR, 8), 0);
            Assert.True(BitConverter.ToUInt64(hpet.ReadHpetOffset(HpetOffset.HPET_MAIN_CTR, 8), 0) > first);
        }

        [Fact]
        public void AcpiMonitorBuffersHoldACountAndSixteenBytesAMonitor()
        {
            var monitors = new AcpiMonitoringService(driver);
            byte[] temperatures = monitors.GetTemperatureSensorData();
            Assert.Equal(8 + 2 * 16, temperatures.Length);
            Assert.Equal(new[] { 2, 1, 45 }, new[] { BitConverter.ToInt32(temperatures, 4), BitConverter.ToInt32(temperatures, 8), BitConverter.ToInt32(temperatures, 12) });
            Assert.Equal(1100, BitConverter.ToInt32(monitors.GetVoltageSensorData(), 12));
            Assert.Equal(8 + 2 * 16, monitors.GetFanSensorData().Length);
            Assert.Equal(1000u, monitors.GetSamplingPeriod());
        }

        [Fact]
        public void TheRecorderKeepsOneRecordACallWithItsError()
        {
            var recorder = new AcpiHardwareSvcRecorder(new AcpiHardwareStandIn());
            Assert.Equal(0u, recorder.Write(0x10, 120, out uint error));
            Assert.Equal(120u, BitConverter.ToUInt32(recorder.Read(0x10, out error), 0));
            Assert.Null(recorder.Read(0x99, out error));
            Assert.Equal(AcpiHardwareStandIn.UnknownControl, error);

            var records = recorder.AcpiHardwareRecord;
            Assert.Equal(new[] { AcpiMethodCallType.Write, AcpiMethodCallType.Read, AcpiMethodCallType.Read }, records.Select(r => r.MethodCall).ToArray());
            Assert.Equal(120u, records[0].WriteValue);
            Assert.Equal(new uint[] { 0, 0, AcpiHardwareStandIn.UnknownControl }, records.Select(r => r.ErrorCode).ToArray());
        }

        [Fact]
        public void TheGraphicsResetWatcherRaisesResetWhenItsEventIsSet()
        {
            var service = new GraphicsDriverService();
            var reset = new ManualResetEvent(false);
            service.Reset += (s, e) => reset.Set();
            using (var signal = new EventWaitHandle(false, EventResetMode.ManualReset, "XtuGraphicsDriverReset"))
            {
                // Another watcher in this process (a core server's) may take a signal first.
                bool raised = false;
                for (int i = 0; i < 50 && !raised; i++)
                {
                    signal.Set();
                    raised = reset.WaitOne(100);
                }
                Assert.True(raised);
            }
        }
    }
}
