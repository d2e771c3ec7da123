// Stand-in for the CPU tuning kernel driver (XTUComponent / iocbios2) and its ACPI monitor
// functions, behind the IDriverWrapper that the 009 services call. A plain register model: the MSRs
// of each core, CPUID leaves, the overclocking mailbox at MSR 0x150, the HPET registers and the
// temperature, voltage and fan monitors. A core runs at its requested ratio within the turbo ratio
// limit of the active core count, and the energy counters grow with time at the model's power.
namespace TuningDriver
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using BravaRex.Common;
    using BravaRex.HardwareServices;

    public class TuningDriverStandIn : IDriverWrapper
    {
        public const int CoreCount = 4;
        public const uint OcMailboxMsr = 0x150;
        const long Success = 0, InvalidFunction = 1, BufferOverflow = 234;

        /// <summary>The MSRs of each core.</summary>
        public readonly Dictionary<uint, ulong>[] Msrs = new Dictionary<uint, ulong>[CoreCount];

        /// <summary>The mailbox values by read command, domain (param1) and param2.</summary>
        public readonly Dictionary<(byte, byte, byte), uint> Mailbox = new Dictionary<(byte, byte, byte), uint>();

        /// <summary>Memory-mapped HPET registers by physical address.</summary>
        public readonly Dictionary<uint, ulong> Hpet = new Dictionary<uint, ulong>();

        /// <summary>Temperature (°C), voltage (mV) and fan (rpm) monitors: id and value.</summary>
        public readonly uint[][] Temperatures = { new uint[] { 1, 45 }, new uint[] { 2, 40 } };
        public readonly uint[][] Voltages = { new uint[] { 1, 1100 } };
        public readonly uint[][] Fans = { new uint[] { 1, 1500 }, new uint[] { 2, 1000 } };

        public uint SamplingPeriodMs = 1000;

        /// <summary>The share of its time each core works, in per cent.</summary>
        public readonly int[] Load = { 50, 25, 10, 0 };

        /// <summary>The power the package and the cores draw, in watts.</summary>
        public double PackageWatts = 45, CoreWatts = 30;
        readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        public readonly List<ulong> GraphicsNotifications = new List<ulong>();
        uint sampleCount;

        public TuningDriverStandIn()
        {
            for (int core = 0; core < CoreCount; core++)
            {
                Msrs[core] = new Dictionary<uint, ulong>
                {
                    [0x10] = 0,                     // time stamp counter
                    [0x17] = 0,                     // platform id
                    [0xE7] = 0,                     // MPERF, counting while the core works
                    [0xCE] = 0x24UL << 8 | 1UL << 28 | 1UL << 29, // max non-turbo ratio 36, ratio and TDP limits programmable
                    [0x198] = 0x24UL << 8 | 1100UL * 8192 / 1000 << 32, // current ratio (see ReadMsr) at 1.1 V
                    [0x199] = 0x24UL << 8,          // requested ratio
                    [0x19C] = 0x884C0000,           // thermal status: 76 below TjMax, reading valid
                    [0x1A2] = 100UL << 16,          // TjMax 100 °C
                    [0x1B1] = 0x88460000,           // package thermal status: 70 below TjMax
                    [0x1AD] = 0x2D2D2F31,           // turbo ratios 49, 47, 45, 45 for 1-4 active cores
                    [0x606] = 0xA0E03,              // RAPL units: power 1/8 W, energy 1/16384 J, time 1/1024 s
                    [0x610] = 95 * 8 | 1UL << 15 | 0x6EUL << 17 | 119UL * 8 << 32 | 1UL << 47, // PL1 95 W over 28 s and PL2 119 W, enabled
                    [0x611] = 0,                    // package energy counter
                    [0x639] = 0,                    // core energy counter
                    [OcMailboxMsr] = 0,
                };
            }
            Mailbox[(0x10, 0, 0)] = 0x31;         // core ratio limit 49
            Mailbox[(0x10, 2, 0)] = 0x2B;         // ring ratio limit 43
            Mailbox[(0x16, 0, 0)] = 0x3FF;        // core IccMax 255.75 A in 1/4 A
            Mailbox[(0x1A, 0, 0)] = 0;            // AVX ratio offset
        }

        public long DeviceIoControl(uint ioControlCode, out long output)
        {
            byte[] outBuffer = new byte[8];
            long status = DeviceIoControl(ioControlCode, null, ref outBuffer);
            output = BitConverter.ToInt64(outBuffer, 0);
            return status;
        }

        public long DeviceIoControl(uint ioControlCode, byte[] inBuffer, ref byte[] outBuffer)
        {
            uint bytesReturned = 0;
            return DeviceIoControl(ioControlCode, inBuffer, (uint)(inBuffer?.Length ?? 0), ref outBuffer, (uint)(outBuffer?.Length ?? 0), ref bytesReturned, IntPtr.Zero);
        }

        public long DeviceIoControl(uint ioControlCode, byte[] inBuffer, uint inBufferSize, ref byte[] outBuffer, uint outBufferSize, ref uint bytesReturned, IntPtr overlapped)
        {
            lock (this)
            {
                byte[] answer;
                try
                {
                    answer = Answer(ioControlCode, inBuffer);
                }
                catch (DriverAccessException e)
                {
                    return e.StatusCode;
                }
                if (answer == null)
                    return InvalidFunction;
                if (outBuffer == null || answer.Length > outBuffer.Length)
                    return BufferOverflow;
                Array.Copy(answer, outBuffer, answer.Length);
                bytesReturned = (uint)answer.Length;
                return Success;
            }
        }

        byte[] Answer(uint ioControlCode, byte[] inBuffer)
        {
            {
                byte[] answer;
                switch ((ioControlCode >> 2) & 0xFFF)
                {
                    case 0x801: answer = BitConverter.GetBytes(0x02000000L); break; // version 2.0.0.0
                    case 0x908: answer = BitConverter.GetBytes(ReadMsr(0, Request<MsrRead>(inBuffer).RegisterId)); break;
                    case 0x90C:
                        var write = Request<MsrWrite>(inBuffer);
                        WriteMsr(0, write.RegisterId, write.MsrByteWrite);
                        answer = BitConverter.GetBytes(0u);
                        break;
                    case 0x90D:
                        var cpuid = Request<CpuIdReadRetrieve>(inBuffer);
                        uint[] leaf = CpuId(cpuid.FunctionInfoType, cpuid.SubfunctionInfoType);
                        cpuid.CpuInfo0 = leaf[0]; cpuid.CpuInfo1 = leaf[1]; cpuid.CpuInfo2 = leaf[2]; cpuid.CpuInfo3 = leaf[3];
                        answer = StructSerializer.RawSerialize(cpuid);
                        break;
                    case 0x910:
                        var multiWrite = Request<MsrMultiCoreWrite>(inBuffer);
                        for (int core = 0; core < CoreCount; core++)
                        {
                            if ((multiWrite.Affinity >> core & 1) != 0)
                                WriteMsr(core, multiWrite.Address, ReadMsr(core, multiWrite.Address) & ~multiWrite.AndMask | multiWrite.OrMask & multiWrite.AndMask); // the AND mask marks the bits written
                        }
                        answer = BitConverter.GetBytes(0u);
                        break;
                    case 0x911: answer = MultiCoreRead(Request<MsrMultiCoreRead>(inBuffer)); break;
                    case 0x912: answer = PerCoreCpuId(Request<CpuPerCoreIdRead>(inBuffer)); break;
                    case 0x913:
                        var hpetRead = Request<HpetOffsetRead>(inBuffer);
                        answer = new byte[hpetRead.ReadLength / 8];
                        Array.Copy(BitConverter.GetBytes(ReadHpet(hpetRead.BaseWithOffset)), answer, Math.Min(8, answer.Length));
                        break;
                    case 0x914:
                        var hpetWrite = Request<HpetOffsetWrite>(inBuffer);
                        answer = BitConverter.GetBytes((uint)ReadHpet(hpetWrite.BaseWithOffset));
                        ulong mask = hpetWrite.WriteLength >= 8 ? ulong.MaxValue : (1UL << (int)(8 * hpetWrite.WriteLength)) - 1;
                        Hpet[hpetWrite.BaseWithOffset] = hpetWrite.WriteData & mask;
                        break;
                    case 0x917: GraphicsNotifications.Add(BitConverter.ToUInt64(inBuffer, 0)); answer = new byte[0]; break;
                    case 0x800: answer = BitConverter.GetBytes(SamplingPeriodMs); break;
                    case 0x802: answer = Monitors(Temperatures, true); break;
                    case 0x803: answer = Monitors(Voltages, true); break;
                    case 0x804: answer = Monitors(Voltages, false); break;
                    case 0x805: answer = Monitors(Temperatures, false); break;
                    case 0x80B: answer = Monitors(Fans, true); break;
                    case 0x80C: answer = Monitors(Fans, false); break;
                    default: return null;
                }
                return answer;
            }
        }

        static T Request<T>(byte[] inBuffer) => StructSerializer.RawDeserialize<T>(inBuffer, 0);

        ulong ReadMsr(int core, uint address)
        {
            if (!Msrs[core].TryGetValue(address, out ulong value))
                throw new DriverAccessException("No MSR 0x" + address.ToString("X"), 0xC0000096); // privileged instruction
            if (address == 0x611 || address == 0x639)
                Msrs[core][address] = value = (ulong)(clock.Elapsed.TotalSeconds * (address == 0x611 ? PackageWatts : CoreWatts) * 16384) & uint.MaxValue;
            if (address == 0x198)
            {
                int active = Math.Max(1, Array.FindAll(Load, load => load > 0).Length);
                ulong limit = Msrs[0][0x1AD] >> 8 * (active - 1) & 0xFF, requested = Msrs[core][0x199] >> 8 & 0xFF;
                Msrs[core][address] = value = value & ~0xFF00UL | Math.Min(limit, requested) << 8;
            }
            if (address == 0x10)
                Msrs[core][address] = value + 3600000;
            if (address == 0xE7)
                Msrs[core][address] = value + (ulong)(36000 * Load[core]);
            return value;
        }

        void WriteMsr(int core, uint address, ulong value)
        {
            if (!Msrs[core].ContainsKey(address))
                throw new DriverAccessException("No MSR 0x" + address.ToString("X"), 0xC0000096);
            Msrs[core][address] = value;
            if (address == OcMailboxMsr && (value >> 63) != 0)
                Msrs[core][address] = RunMailbox(value);
        }

        /// <summary>
        /// One mailbox command: an even command reads, the odd one above it writes. The result has
        /// the completion code in bits 32-39 and the busy bit 63 clear: 1 for an unknown command,
        /// 2 for an unknown domain.
        /// </summary>
        ulong RunMailbox(ulong request)
        {
            byte command = (byte)(request >> 32), param1 = (byte)(request >> 40), param2 = (byte)(request >> 48);
            uint data = (uint)request;
            if (!Enum.IsDefined(typeof(MailboxCommand), command))
                return 1UL << 32;
            if (param1 > (byte)MailboxDomain.SystemAgent)
                return 2UL << 32;
            if (command == (byte)MailboxCommand.ReadCapabilities)
                return 0x50UL | 1UL << 8 | 1UL << 9 | 1UL << 10; // max ratio 80; ratio, voltage, offset supported
            var key = ((byte)(command & 0xFE), param1, param2);
            if ((command & 1) != 0)
                Mailbox[key] = data;
            Mailbox.TryGetValue(key, out uint value);
            return value;
        }

        static uint[] CpuId(uint function, uint subfunction)
        {
            switch (function)
            {
                case 0: return new uint[] { 0x16, Ascii("Genu"), Ascii("ntel"), Ascii("ineI") };
                case 1: return new uint[] { 0x906EC, (uint)CoreCount << 16, 0x7FFAFBFF, 0xBFEBFBFF }; // family 6 model 0x9E
                case 6: return new uint[] { 0x27F7, 2, 9, 0 };
                case 0x16: return new uint[] { 3600, 4900, 100, 0 }; // base, max and bus MHz
                case 0x80000000: return new uint[] { 0x80000008, 0, 0, 0 };
                case 0x80000002:
                case 0x80000003:
                case 0x80000004:
                    string brand = "Stand-in Processor @ 3.60GHz".PadRight(48, '\0');
                    int at = (int)(function - 0x80000002) * 16;
                    return new uint[] { Ascii(brand.Substring(at, 4)), Ascii(brand.Substring(at + 4, 4)), Ascii(brand.Substring(at + 8, 4)), Ascii(brand.Substring(at + 12, 4)) };
                default: return new uint[4];
            }
        }

        static uint Ascii(string four) => BitConverter.ToUInt32(Encoding.ASCII.GetBytes(four), 0);

        byte[] MultiCoreRead(MsrMultiCoreRead request)
        {
            var output = new byte[2072];
            BitConverter.GetBytes((ulong)Environment.TickCount).CopyTo(output, 0);
            BitConverter.GetBytes((ulong)DateTime.UtcNow.Ticks).CopyTo(output, 8);
            BitConverter.GetBytes(request.Affinity).CopyTo(output, 16);
            for (int core = 0; core < CoreCount; core++)
            {
                if ((request.Affinity >> core & 1) != 0)
                    BitConverter.GetBytes(ReadMsr(core, request.Address)).CopyTo(output, 24 + 8 * core);
            }
            return output;
        }

        byte[] PerCoreCpuId(CpuPerCoreIdRead request)
        {
            var output = new byte[1032];
            BitConverter.GetBytes(request.Affinity).CopyTo(output, 0);
            for (int core = 0; core < CoreCount; core++)
            {
                if ((request.Affinity >> core & 1) == 0)
                    continue;
                uint[] leaf = CpuId((uint)request.InfoType, (uint)request.InfoParam);
                if (request.InfoType == 1)
                    leaf[1] |= (uint)core << 24; // initial APIC id
                for (int i = 0; i < 4; i++)
                    BitConverter.GetBytes(leaf[i]).CopyTo(output, 8 + 16 * core + 4 * i);
            }
            return output;
        }

        /// <summary>The main counter (0xF0) runs on; the other registers hold what was written.</summary>
        ulong ReadHpet(uint address)
        {
            Hpet.TryGetValue(address, out ulong value);
            if ((address & 0x3FF) == 0xF0)
                Hpet[address] = value + 14318;
            return value;
        }

        /// <summary>
        /// A monitor buffer: the sample count and monitor count, then id, value, minimum and maximum
        /// of each monitor; or only the two counts.
        /// </summary>
        byte[] Monitors(uint[][] monitors, bool withData)
        {
            var output = new byte[withData ? 8 + 16 * monitors.Length : 8];
            BitConverter.GetBytes(++sampleCount).CopyTo(output, 0);
            BitConverter.GetBytes(monitors.Length).CopyTo(output, 4);
            for (int i = 0; withData && i < monitors.Length; i++)
            {
                BitConverter.GetBytes(monitors[i][0]).CopyTo(output, 8 + 16 * i);
                BitConverter.GetBytes(monitors[i][1]).CopyTo(output, 12 + 16 * i);
                BitConverter.GetBytes(0u).CopyTo(output, 16 + 16 * i);
                BitConverter.GetBytes(monitors[i][1] * 2).CopyTo(output, 20 + 16 * i);
            }
            return output;
        }
    }
}
