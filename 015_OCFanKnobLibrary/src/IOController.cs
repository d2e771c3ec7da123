using System;
using System.Collections.Generic;

namespace OCFanKnobLibrary
{
    /// <summary>
    /// The fan channels of an IO controller (rpm, duty 0-255, temperature), its smart-fan tables
    /// and the GPIO hardware button.
    /// </summary>
    public interface IIOController
    {
        string Name { get; }

        bool GetFanRpmByFanIndex(int fanIndex, out short rpm);

        bool GetFanPwmRpmByFanIndex(int fanIndex, out short duty, out short rpm);

        bool GetFanTemperatureByFanIndex(int fanIndex, out short temperature);

        bool SetSmartFanData(List<IOControllerSmartFanData> smartFanDataList);

        bool GetGpioHardwareButtonState(short page, short index, ushort dataOffset, ushort verifyBit, out bool activated);

        bool SwitchGpioHardwareButtonState(short page, short index, ushort dataOffset, ushort settingBit);
    }

    /// <summary>
    /// The Nuvoton hardware-monitor registers, by page (bank) and index:
    /// page 0x01 holds the status of fan channel n: rpm at 0x00+2n (high) and 0x01+2n (low), duty
    /// (0-255) at 0x20+n, and the temperature (°C) that drives it at 0x30+n;
    /// page 0x10+n holds channel n's smart-fan table: point temperatures at 0x00-0x07, point duties
    /// (0-255) at 0x08-0x0F, the point count at 0x10, the tolerance at 0x11, and the critical
    /// temperature, duty and tolerance at 0x12-0x14.
    /// Each access holds the port mutex that the LED bar shares.
    /// </summary>
    public abstract class NuvotonIOController : IIOController
    {
        const int StatusPage = 0x01, SmartFanPage = 0x10, MaxPoints = 8, MaxFans = 8;

        public abstract string Name { get; }

        protected abstract byte Read(short page, short index);

        protected abstract void Write(short page, short index, byte value);

        T Locked<T>(Func<T> access)
        {
            Inpout32Library.AcquireMutex();
            try
            {
                return access();
            }
            catch (Exception ex)
            {
                Log.WriteLine(Name + " port access failed: " + ex.Message);
                return default(T);
            }
            finally
            {
                Inpout32Library.ReleaseMutex();
            }
        }

        public bool GetFanRpmByFanIndex(int fanIndex, out short rpm) => GetFanPwmRpmByFanIndex(fanIndex, out _, out rpm);

        public bool GetFanPwmRpmByFanIndex(int fanIndex, out short duty, out short rpm)
        {
            short readDuty = 0, readRpm = 0;
            bool ok = fanIndex >= 0 && fanIndex < MaxFans && Locked(() =>
            {
                readRpm = (short)(Read(StatusPage, (short)(2 * fanIndex)) << 8 | Read(StatusPage, (short)(2 * fanIndex + 1)));
                readDuty = Read(StatusPage, (short)(0x20 + fanIndex));
                return true;
            });
            duty = readDuty;
            rpm = readRpm;
            return ok;
        }

        public bool GetFanTemperatureByFanIndex(int fanIndex, out short temperature)
        {
            short read = 0;
            bool ok = fanIndex >= 0 && fanIndex < MaxFans && Locked(() =>
            {
                read = Read(StatusPage, (short)(0x30 + fanIndex));
                return true;
            });
            temperature = read;
            return ok;
        }

        /// <summary>
        /// Writes each channel's table: at most eight points, then the tolerance and the critical point
        /// where they are given.
        /// </summary>
        public bool SetSmartFanData(List<IOControllerSmartFanData> smartFanDataList)
        {
            return Locked(() =>
            {
                foreach (IOControllerSmartFanData data in smartFanDataList)
                {
                    if (data.ControlIndex < 0 || data.ControlIndex >= MaxFans || data.PointList.Count > MaxPoints)
                        return false;
                    short page = (short)(SmartFanPage + data.ControlIndex);
                    for (int i = 0; i < data.PointList.Count; i++)
                    {
                        Write(page, (short)i, (byte)data.PointList[i].Temperature);
                        Write(page, (short)(MaxPoints + i), (byte)data.PointList[i].FanDuty);
                    }
                    Write(page, 0x10, (byte)data.PointList.Count);
                    if (data.TemperatureTolerance.HasValue)
                        Write(page, 0x11, (byte)data.TemperatureTolerance.Value);
                    if (data.CriticalPoint != null)
                    {
                        Write(page, 0x12, (byte)data.CriticalPoint.Temperature);
                        Write(page, 0x13, (byte)data.CriticalPoint.FanDuty);
                        Write(page, 0x14, (byte)data.CriticalPoint.Tolerance);
                    }
                }
                return true;
            });
        }

        /// <summary>The button is activated when bit dataOffset of the register equals verifyBit.</summary>
        public bool GetGpioHardwareButtonState(short page, short index, ushort dataOffset, ushort verifyBit, out bool activated)
        {
            bool state = false;
            bool ok = Locked(() =>
            {
                state = (Read(page, index) >> dataOffset & 1) == verifyBit;
                return true;
            });
            activated = state;
            return ok;
        }

        /// <summary>
        /// Pulses bit dataOffset of the register (settingBit, then back), which turns the button over.
        /// </summary>
        public bool SwitchGpioHardwareButtonState(short page, short index, ushort dataOffset, ushort settingBit)
        {
            return Locked(() =>
            {
                byte value = Read(page, index);
                byte mask = (byte)(1 << dataOffset);
                Write(page, index, (byte)(settingBit != 0 ? value | mask : value & ~mask));
                Write(page, index, (byte)(settingBit != 0 ? value & ~mask : value | mask));
                return true;
            });
        }
    }

    /// <summary>
    /// The NCT6685D embedded controller, reached through its page/index/data ports 0xA00-0xA02.
    /// </summary>
    public class IOControllerNCT6685D : NuvotonIOController
    {
        const short PagePort = 0xA00, IndexPort = 0xA01, DataPort = 0xA02;

        public override string Name => "NCT6685D";

        protected override byte Read(short page, short index)
        {
            Inpout32Library.Write(PagePort, 0xFF);
            Inpout32Library.Write(PagePort, page);
            Inpout32Library.Write(IndexPort, index);
            Inpout32Library.Read(DataPort, out short data);
            Inpout32Library.Write(PagePort, 0xFF);
            return (byte)data;
        }

        protected override void Write(short page, short index, byte value)
        {
            Inpout32Library.Write(PagePort, 0xFF);
            Inpout32Library.Write(PagePort, page);
            Inpout32Library.Write(IndexPort, index);
            Inpout32Library.Write(DataPort, value);
            Inpout32Library.Write(PagePort, 0xFF);
        }
    }

    /// <summary>
    /// The NCT6795D Super-I/O's hardware monitor, reached through its address/data ports
    /// 0x295/0x296, the bank chosen in register 0x4E.
    /// </summary>
    public class IOControllerNCT6795D : NuvotonIOController
    {
        const short AddressPort = 0x295, DataPort = 0x296, BankSelect = 0x4E;

        public override string Name => "NCT6795D";

        void Select(short bank, short index)
        {
            Inpout32Library.Write(AddressPort, BankSelect);
            Inpout32Library.Write(DataPort, bank);
            Inpout32Library.Write(AddressPort, index);
        }

        protected override byte Read(short page, short index)
        {
            Select(page, index);
            Inpout32Library.Read(DataPort, out short data);
            return (byte)data;
        }

        protected override void Write(short page, short index, byte value)
        {
            Select(page, index);
            Inpout32Library.Write(DataPort, value);
        }
    }
}
