namespace BravaRex.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using BravaRex.Common;
    using BravaRex.HardwareServices;

    /// <summary>
    /// The processor's registers as the tuning controls and monitors use them: MSR bit fields on
    /// one core or each core, the overclocking mailbox, and CPUID.
    /// </summary>
    public class Processor
    {
        public readonly IMsrService Msr;
        public readonly IOcMailboxService Mailbox;

        public Processor(IMsrService msr, IOcMailboxService mailbox)
        {
            Msr = msr;
            Mailbox = mailbox;
            List<uint> leaf1 = msr.ReadCpuInfo(1);
            CoreCount = leaf1.Count > 1 ? Math.Max(1, (int)(leaf1[1] >> 16 & 0xFF)) : 1;
            Family = leaf1.Count > 0 ? (int)(leaf1[0] >> 8 & 0xF) : 0;
        }

        public int CoreCount { get; }

        public int Family { get; }

        public ulong AllCores => CoreCount >= 64 ? ulong.MaxValue : (1UL << CoreCount) - 1;

        static ulong Mask(int width) => width >= 64 ? ulong.MaxValue : (1UL << width) - 1;

        public ulong ReadField(uint msr, int offset, int width) => Msr.ReadRawMsr(msr) >> offset & Mask(width);

        public void WriteField(uint msr, int offset, int width, ulong value)
        {
            ulong old = Msr.ReadRawMsr(msr);
            Check(Msr.WriteRawMsr(msr, old & ~(Mask(width) << offset) | (value & Mask(width)) << offset), "MSR 0x" + msr.ToString("X"));
        }

        /// <summary>A field of the MSR on each core, in core order.</summary>
        public ulong[] ReadFieldPerCore(uint msr, int offset, int width)
        {
            var request = StructSerializer.RawSerialize(new MsrMultiCoreRead { Address = msr, Affinity = AllCores });
            return (Msr.ReadRawMultiCoreMsr(request).MsrData?[0] ?? new ulong[CoreCount]).Take(CoreCount).Select(v => v >> offset & Mask(width)).ToArray();
        }

        public void WriteFieldOnCore(int core, uint msr, int offset, int width, ulong value)
        {
            Check(Msr.WriteRawMultiCoreMsr(msr, 1UL << core, Mask(width) << offset, (value & Mask(width)) << offset), "MSR 0x" + msr.ToString("X"));
        }

        public uint ReadMailbox(MailboxCommand command, MailboxDomain domain) => Mailbox.ReadMailbox((byte)command, (byte)domain, 0);

        public void WriteMailbox(MailboxCommand command, MailboxDomain domain, uint value) =>
            Check(Mailbox.WriteMailbox(value, (byte)command, (byte)domain, 0), "mailbox command 0x" + ((byte)command).ToString("X"));

        public string BrandString()
        {
            var text = new StringBuilder();
            for (uint leaf = 0x80000002; leaf <= 0x80000004; leaf++)
                foreach (uint register in Msr.ReadCpuInfo(leaf))
                    text.Append(Encoding.ASCII.GetString(BitConverter.GetBytes(register)));
            return text.ToString().TrimEnd('\0').Trim();
        }

        static void Check(uint status, string what)
        {
            if (status != 0)
                throw new DriverAccessException("Writing " + what + " failed", status);
        }
    }
}
