using System;
using System.Windows.Media;
using LEDBarLibrary.Interface;
using PortIOLibrary;

namespace LEDBarLibrary
{
    /// <summary>
    /// The Nuvoton LED bar of the single- and dual-colour models: the same chip, ports and
    /// registers as B906's.
    /// </summary>
    internal class NuvotonLED : NuvotonLED_B906
    {
    }

    /// <summary>
    /// The B903 LED micro-controller: the Elmerex command set on the same SMBus device.
    /// </summary>
    internal class MCULED : ElmerexLED
    {
        public MCULED()
        {
            SetChiptype(Chiptype.Elmerex_B903);
        }
    }

    /// <summary>
    /// The Fintek LED controller on the SMBus (device 0x5C), programmed through the registers of
    /// Interface.Offset; it lights all its LEDs in one colour.
    /// </summary>
    internal class FinTek : IMCU_LED
    {
        const int SMBusBaseAddr = 0xF040;
        const int SMBusBaseAddr_SupportVGA = 0xF000;
        const uint FinTek_ID = 0x5C;

        /// <summary>1 when the controller answers on the bus, else 0.</summary>
        public int DeviceReady { get; private set; }

        public FinTek()
        {
            Init(LEDBarSetting.GetVGASupport());
        }

        public void Init(bool IsSupportVGA)
        {
            SMbusUtility.SetBaseAddress(IsSupportVGA ? SMBusBaseAddr_SupportVGA : SMBusBaseAddr);
            DeviceReady = SMbusUtility.ReadByte(FinTek_ID | 1, (uint)Offset.Fill_All_br) < 0 ? 0 : 1;
        }

        public string ChipType()
        {
            return Chiptype.Fintek.ToString();
        }

        void Write(Offset offset, uint value)
        {
            SMbusUtility.WriteByte(FinTek_ID, (uint)offset, value);
        }

        public void SetColor(short r, short g, short b)
        {
            Write(Offset.Fill_All_r, (uint)r);
            Write(Offset.Fill_All_g, (uint)g);
            Write(Offset.Fill_All_b, (uint)b);
            Write(Offset.Fill_All_br, 0xFF);
        }

        public void DynamicSetColor(int ledNumber, Color setColor)
        {
            SetColor(setColor.R, setColor.G, setColor.B);
        }

        public void SwitchMode(Mode mode)
        {
            switch (mode)
            {
                case Mode.Breath: Write(Offset.Breathing, 1); break;
                case Mode.Random: Write(Offset.Random, 1); break;
                case Mode.Ranbow: Write(Offset.Ranbow, 1); break;
                case Mode.RGB_Meteor_shower: Write(Offset.RGB_Meteor_shower, 1); break;
                case Mode.RGB_lightning: Write(Offset.RGB_lightning, 1); break;
                case Mode.RGB_Marquee: Write(Offset.RGB_Marquee, 1); break;
                case Mode.Flashing:
                case Mode.DoubleFlashing:
                    Write(Offset.Flashing_length_All, mode == Mode.Flashing ? 1u : 2u);
                    Write(Offset.Flashing_frequency_All, 1);
                    break;
                case Mode.Audio:
                case Mode.AudioPop:
                case Mode.AudioRap:
                case Mode.AudioJazz:
                case Mode.AudioPlay:
                case Mode.AudioMovie:
                    Write(Offset.RGB_Music_mode, 1);
                    Write(Offset.MusicMode_On, 1);
                    break;
                default: Write(Offset.Fill_All_br, 0xFF); break;
            }
        }

        public void TurnOffLED(bool S3modeoff)
        {
            Write(Offset.RGB_Off, 1);
        }

        public void PutPeak(int peakValue)
        {
            Write(Offset.RGB_Music_mode, (uint)peakValue);
        }

        /// <summary>The controller keeps its last setting itself.</summary>
        public void KeepSetting()
        {
        }
    }
}
