using System.Collections.Generic;
using PortIOLibrary;
using Xunit;

namespace Suite.Tests.PortIO
{
    public class PortIOTests
    {
        [Fact]
        public void RawPortWriteIsReadBack()
        {
            Assert.True(IOUtility.IsInpoutDriverAvailable());
            Assert.True(IOUtility.Write(0x2E, 0x87));
            Assert.True(IOUtility.Read(0x2E, out int value));
            Assert.Equal(0x87, value);
        }

        [Fact]
        public void SmbusTransfersReachTheSlaveAndAMissingSlaveFails()
        {
            SMbusUtility.SetBaseAddress(0xF040);
            Assert.True(SMbusUtility.WriteByte(0x52, 0x88, 0x5A));
            Assert.Equal(0x5A, SMbusUtility.ReadByte(0x53, 0x88));

            Assert.True(SMbusUtility.WriteWord(0x52, 0x10, 0x34, 0x12));
            SMbusUtility.ReadWord(0x53, 0x10, out int low, out int high);
            Assert.Equal(new[] { 0x34, 0x12 }, new[] { low, high });

            var block = new List<uint> { 1, 2, 3, 4, 5 };
            Assert.True(SMbusUtility.WriteBlock(0x52, 0x23, block));
            Assert.Equal(new List<int> { 1, 2, 3, 4, 5 }, SMbusUtility.ReadBlock(0x53, 0x23));

            Assert.Equal(-1, SMbusUtility.ReadByte(0x61, 0x00));
            Assert.False(SMbusUtility.WriteByte(0x60, 0x00, 1));
        }
    }
}
