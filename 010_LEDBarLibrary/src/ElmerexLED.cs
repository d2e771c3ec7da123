/*
 * Drives an LED controller over SMBus. Each write goes through PortIOLibrary.SMbusUtility to one
 * device address and names a register and a value. Init must run first to set the SMBus base
 * address. SwitchMode first makes the same write TurnOffLED uses, then writes the register
 * sequence for one effect, and several effects call SetColor first to load colors. SetColor picks
 * one of three paths from the select-all setting and the audio flag: it either broadcasts one
 * color or writes each LED's saved color. The Userdefine effect uploads saved records framed by
 * writes to register 0x50.
 */
using System;
using System.Collections.Generic;

namespace LEDBarLibrary
{
    class ElmerexLED : Interface.IMCU_LED
    {
        /// <summary>
        /// Base address handed to SMbusUtility by Init; the next constant is chosen instead when
        /// Init is told VGA is supported.
        /// </summary>
        const int SMBusBaseAddr = 0xF040;
        const int SMBusBaseAddr_SupportVGA = 0xF000;
        /// <summary>
        /// Device address passed as the first argument of every SMBus write in this class.
        /// </summary>
        const UInt32 Elmerex_ID = 0x52; 

        /// <summary>
        /// Reported by ChipType; starts as the string form of a fixed Chiptype enum value and is
        /// replaced whenever SetChiptype is called.
        /// </summary>
        string Chiptype = Interface.Chiptype.Elmerex_R5F104.ToString();
        /// <summary>
        /// Set by SetThreadAudio or by SwitchMode(Audio), and cleared at the start of every
        /// SwitchMode call. While it is set and select-all is off, SetColor broadcasts its
        /// arguments to all LEDs instead of replaying the per-LED list.
        /// </summary>
        bool IsThreadAudio = false;

        /// <summary>
        /// Must run before any write, since SMbusUtility needs its base address and this is the
        /// only place the class sets it.
        /// </summary>
        public void Init(bool IsSupportVGA)
        {
            if (IsSupportVGA)
            {
                PortIOLibrary.SMbusUtility.SetBaseAddress(SMBusBaseAddr_SupportVGA);
            }
            else
            {
                PortIOLibrary.SMbusUtility.SetBaseAddress(SMBusBaseAddr);
            }
        }

        public string ChipType()
        {
            return Chiptype;
        }

        /// <summary>
        /// AudioThread 模式 使用
        /// </summary>
        public void SetThreadAudio()
        {
            IsThreadAudio = true;
        }

        /// <summary>
        /// 不同的 Elmerex IC 對應Chiptype
        /// </summary>
        /// <param name="type">EnumChip type</param>
        public void SetChiptype(Interface.Chiptype type)
        {
            Chiptype = type.ToString();
        }

        /// <summary>
        /// for SW GUI 使用
        /// </summary>
        /// <param name="r"></param>
        /// <param name="g"></param>
        /// <param name="b"></param>
        public void SetColor(Int16 r, Int16 g, Int16 b)
        {
            // Select-all is checked before the audio flag, and both branches send the same
            // sequence: mask 0xFF to register 0x80 so every LED is addressed, 0x01 to 0x81, then
            // R, G and B to 0x88, 0x89 and 0x8A.
            if (LEDBarSetting.GetLedSelectAll())
            {
                PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x80, 0xFF);
                PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x81, 0x01);

                PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x88, (uint)r);
                PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x89, (uint)g);
                PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x8A, (uint)b);
            }
            else if (IsThreadAudio)
            {
                PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x80, 0xFF);
                PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x81, 0x01);

                PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x88, (uint)r);
                PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x89, (uint)g);
                PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x8A, (uint)b);
            }
            else
            {
                // Only in this branch are the r, g and b arguments ignored; colors come from the
                // per-LED list, which is reloaded on every call so the latest saved setting is
                // used.
                LEDBarSetting.LoadLEDNumList();

                foreach (KeyValuePair<string, string> Info in LEDBarSetting.LEDNumList)
                {
                    // List keys are 1-based LED numbers, so key "3" becomes bit index 2; a
                    // non-numeric key makes Convert.ToInt32 throw out of SetColor.
                    int ledNumber = Convert.ToInt32(Info.Key) - 1;

                    // Values are color strings that ColorConverter accepts, such as "#FF00FF00";
                    // only R, G and B are sent, never the alpha byte.
                    System.Windows.Media.Color setColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(Info.Value);

                    DynamicSetColor(ledNumber, setColor);

                }
            }
        }

        /// <summary>
        /// Addresses one LED by writing a single-bit mask to register 0x80, then writes its R, G
        /// and B to 0x88-0x8A. Unlike the broadcast path, it does not write 0x81. Example:
        /// ledNumber 2 gives mask 1 &lt;&lt; 2 = 0x04.
        /// </summary>
        public void DynamicSetColor(int ledNumber, System.Windows.Media.Color setColor)
        {
            int ledAddress = 1 << ledNumber;
            PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x80, (uint)(ledAddress));
            PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x88, (uint)setColor.R);
            PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x89, (uint)setColor.G);
            PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x8A, (uint)setColor.B);
        }


        /// <summary>
        /// for owner dispatch ， 舊檔使用
        /// </summary>
        /// <param name="Mode"></param>
        public void SwitchMode(Interface.Mode Mode)
        {
            // The same write TurnOffLED makes. A mode with no case below ends with only this
            // write, and so does Userdefine with an empty list.
            PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x9F, 0x00);

            // Cleared before the switch so only the Audio case leaves the flag set. It also means
            // the SetColor calls below take the select-all or per-LED path, never the audio
            // broadcast.
            IsThreadAudio = false;

            switch (Mode)
            {
                // Most effect cases select all LEDs (0x80 = 0xFF, 0x81 = 0x01) and end with one
                // write whose register picks the effect; SettingRecord sends these same register
                // numbers as its mode byte.
                case Interface.Mode.Breath: 
                    {
                        PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x80, 0xFF);
                        PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x81, 0x01);
                        PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0xE1, 0x14);
                        PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x90, 0x00);

                        // Breath loads a fixed color, full red with no green or blue, rather than
                        // reading the selected color.
                        PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x88, 0xFF);
                        PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x89, 0x00);
                        PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x8A, 0x00);
                        break;
                    }

                // Writes only 0x81 and leaves the colors to a later SetColor call.
                case Interface.Mode.Color:
                    {
                        PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x81, 0x01);
                        break;
                    }

                case Interface.Mode.Random:
                    {
                        PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x80, 0xFF);
                        PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x81, 0x01);
                        PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x98, 0x00);
                        break;
                    }

                case Interface.Mode.Ranbow:
                    {
                        PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x80, 0xFF);
                        PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x81, 0x01);
                        PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x95, 0x00);
                        break;
                    }



                case Interface.Mode.RGB_Meteor_shower:
                    {
                        // When select-all is off, SetColor ignores this color and writes each LED
                        // from the saved list instead, so the effect starts from the per-LED
                        // colors.
                        System.Windows.Media.Color TempColor;
                        LEDBarSetting.GetSelectedColor(out TempColor);
                        SetColor(TempColor.R, TempColor.G, TempColor.B);
                       
                        PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x80, 0xFF);
                        PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x81, 0x01);
                        PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x93, 0x00);
                        break;
                    }

                case Interface.Mode.RGB_lightning:
                    {
                        PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x80, 0xFF);
                        PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x81, 0x01);
                        PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x96, 0x00);
                        break;
                    }

                case Interface.Mode.RGB_Marquee:
                    {
                       System.Windows.Media.Color TempColor;
                       LEDBarSetting.GetSelectedColor(out TempColor);
                       SetColor(TempColor.R, TempColor.G, TempColor.B);

                        PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x80, 0xFF);
                        PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x81, 0x01);
                        PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x92, 0x00);
                        break;
                    }

                case Interface.Mode.Audio:
                    {
                        // No register write follows the initial one; only the flag changes, and
                        // later SetColor calls read it.
                        IsThreadAudio = true;
                        break;
                    }

                case Interface.Mode.Water_drop:
                    {
                        System.Windows.Media.Color TempColor;
                        LEDBarSetting.GetSelectedColor(out TempColor);
                        SetColor(TempColor.R, TempColor.G, TempColor.B);

                        PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x80, 0xFF);
                        PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x81, 0x01);
                        PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0xE1, 0x03); //0xE1 Time_init_T1 
                        PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x94, 0x00);
                        break;
                    }

                case Interface.Mode.Flashing:
                    {
                        System.Windows.Media.Color TempColor;
                        LEDBarSetting.GetSelectedColor(out TempColor);
                        SetColor(TempColor.R, TempColor.G, TempColor.B);

                        PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x80, 0xFF);
                        PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x81, 0x01);

                        PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0xE2, 0x64);//0xE2 Time_hold_T0
                        PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0xE0, 0x00);//0xE0 Time_ON
                        PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0xE1, 0x0A);//0xE1 Time_OFF

                        PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x91, 0x00);
                        break;
                    }

                case Interface.Mode.DoubleFlashing:
                    {
                        System.Windows.Media.Color TempColor;
                        LEDBarSetting.GetSelectedColor(out TempColor);
                        SetColor(TempColor.R, TempColor.G, TempColor.B);

                        PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x80, 0xFF);
                        PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x81, 0x01);              
                        
                        PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0xE2, 0x32);//0xE2 Time_hold_T0
                        PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0xE0, 0x02);//0xE0 Time_ON
                        PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0xE1, 0x0A);//0xE1 Time_OFF
                        PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0xE5, 0x64);//0xE5 Time_hold_T1
                        PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0xE3, 0x00);//0xE3 Time_ON
                        PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x99, 0x00);
                        break;
                    }

                case Interface.Mode.AudioPop:
                    {
                        // The audio effects share register 0x9E and differ only in the value
                        // written to it: here 0x0D, and 0x16 for AudioRap.
                        PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x80, 0xFF);
                        PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x81, 0x01);
                        PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x9E, 0x0D);
                        break;
                    }

                case Interface.Mode.AudioRap:
                    {
                        PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x80, 0xFF);
                        PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x81, 0x01);
                        PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x9E, 0x16);
                        break;
                    }

                case Interface.Mode.AudioJazz:
                    {
                        System.Windows.Media.Color TempColor;
                        LEDBarSetting.GetSelectedColor(out TempColor);
                        SetColor(TempColor.R, TempColor.G, TempColor.B);

                        PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x80, 0xFF);
                        PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x81, 0x01);
                        PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x9E, 0x06);
                        break;
                    }

                case Interface.Mode.AudioPlay:
                    {
                        PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x80, 0xFF);
                        PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x81, 0x01);
                        PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x9E, 0x0A);
                        break;
                    }


                case Interface.Mode.AudioMovie:
                    {
                        System.Windows.Media.Color TempColor;
                        LEDBarSetting.GetSelectedColor(out TempColor);
                        SetColor(TempColor.R, TempColor.G, TempColor.B);

                        PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x80, 0xFF);
                        PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x81, 0x01);
                        PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x9E, 0x12);
                        break;
                    }

                case Interface.Mode.Userdefine:
                    {
                        // Reloads the saved records on every call; with none, the method returns
                        // after only the initial write.
                        LEDBarSetting.LoadUserdefineSetting();

                        if (LEDBarSetting.UserDefineList.Count == 0)
                        {
                            return;
                        }

                        // Register 0x50 frames the upload: 0x01 before the first record, 0x02
                        // after each one (written by SettingRecord) and 0x03 at the end. Two
                        // records give the sequence 1, 2, 2, 3.
                        PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x50, 0x01);

                        foreach (var UDInfomation in LEDBarSetting.UserDefineList)
                        {
                            string LedMode = UDInfomation.LedMode;
                            // Time and both colors are stored as strings. A non-numeric time or an
                            // unparsable color throws here, after 0x50 = 0x01 has been sent and
                            // without the closing 0x03.
                            int Time = Convert.ToInt32(UDInfomation.Time);
                            System.Windows.Media.Color Start = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(UDInfomation.StartColor);
                            System.Windows.Media.Color Stop = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(UDInfomation.StopColor);

                            SettingRecord(LedMode, Time, Start, Stop);
                        }

                        PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x50, 0x03);
                        break;
                    }

               
            }
        }

        /// <summary>
        /// 使用者自訂義模式下，進行Recording的動作
        /// </summary>
        /// <param name="ledmode"></param>
        /// <param name="time"></param>
        /// <param name="start"></param>
        /// <param name="stop"></param>
        private void SettingRecord(string ledmode, int time, System.Windows.Media.Color start, System.Windows.Media.Color stop)
        {
            // Maps the saved mode name to the same effect register SwitchMode uses and writes it
            // to 0x51. A name that matches no case writes nothing here, but the time, the colors
            // and the closing 0x02 are still sent.
            switch (ledmode)
            {
                case "Breath": PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x51, 0x90); break;
                case "Ranbow": PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x51, 0x95); break;
                case "RGB_lightning": PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x51, 0x96); break;
                case "RGB_Marquee": PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x51, 0x92); break;
                case "RGB_Meteor_shower": PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x51, 0x93); break;
                case "Flashing": PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x51, 0x91); break;
                case "DoubleFlashing": PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x51, 0x99); break;
                case "WaterDrop": PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x51, 0x94); break;
            }

            PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, Elmerex_ID, (uint)time); 

            // The start color goes to 0x53-0x55 and the stop color to 0x56-0x58, each in R, G, B
            // order.
            PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x53, (uint)start.R);
            PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x54, (uint)start.G);
            PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x55, (uint)start.B);
            PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x56, (uint)stop.R);
            PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x57, (uint)stop.G);
            PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x58, (uint)stop.B);
            // Marks the end of this record; SwitchMode writes 0x01 before the first record and
            // 0x03 after the last.
            PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x50, 0x02);

        }

        public void TurnOffLED(bool S3Modeoff)
        {
            // The same single write SwitchMode makes before it sets up a new effect.
            PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0x9F, 0x00);
        }

        /// <summary>
        /// Audio 模式顯示梯型圖資料
        /// </summary>
        /// <param name="peakValue"></param>
        public void PutPeak(int peakValue)
        {
            // The same level goes to both 0xEE and 0xEF, with one SMBus write each.
            PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0xEE, (uint)peakValue);
            PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0xEF, (uint)peakValue);
        }

        /// <summary>
        /// Keep Last Setting 
        /// </summary>
        public void KeepSetting()
        {
            // Writes 0x00 to 0xF4, then sends the fixed eight-value list to register 0x23 in one
            // block write, in list order.
            PortIOLibrary.SMbusUtility.WriteByte(Elmerex_ID, 0xF4, 0x00);
            List<UInt32> WriteList = new List<UInt32>() { 0x00, 0x5A, 0xA5, 0x1F, 0xF1, 0x8C, 0x8B, 0x8A };
            PortIOLibrary.SMbusUtility.WriteBlock(Elmerex_ID, 0x23, WriteList);
        }


    }


}
