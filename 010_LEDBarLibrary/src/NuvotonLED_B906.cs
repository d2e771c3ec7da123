/*
 * Controls an LED bar through a chip's paged register space, reached by three I/O ports: page,
 * index and data. Each access writes 0xFF and then a page number to the page port, the register
 * index to the index port, reads or writes the data port, and finally writes 0xFF to the page port
 * again. Register 0x10 of page 0x08 holds the effect in its low bits and the S3 setting in bit 7,
 * so SetS3Mode and SWControl_SwitchMode each read it and rewrite only their part. Color registers
 * 0x12-0x17 hold two RGB triples, and SetColor fills both with the same values.
 */
using System;

namespace LEDBarLibrary
{
    internal class NuvotonLED_B906 : Interface.ILED
    {
        /// <summary>
        /// Port numbers passed to PortIO.Inpout; the page port also takes 0xFF before and after
        /// each access.
        /// </summary>
        const Int16 PageAddress = 0xA00;
        const Int16 IndexAddress = 0xA01;
        const Int16 DataAddress = 0xA02;

        /// <summary>
        /// Set only by SetDualColor and never reset; IsSupportDualColor reports it.
        /// </summary>
        bool IsDualColor = false;
        /// <summary>
        /// Always true; IsSupportS3Mode reports it.
        /// </summary>
        bool IsS3modeSupport = true;

        public void EnableSWControl()
        {
        }


        /// <summary>
        /// Read-modify-write of register 0x10: turning on sets bit 7 and turning off clears it,
        /// leaving the mode bits alone. Example: 0x02 becomes 0x82, and 0x82 becomes 0x02. If the
        /// read fails, nothing is written.
        /// </summary>
        public void SetS3Mode(bool isTurnOn)
        {
            PortIO.Inpout.Write(PageAddress, 0xFF);
            PortIO.Inpout.Write(PageAddress, 0x08);
            PortIO.Inpout.Write(IndexAddress, 0x10);

            Int16 ReadReuslt;
            bool isSuccess = PortIO.Inpout.Read(DataAddress, out ReadReuslt);
            if (isSuccess)
            {
                UInt32 SetValue = 0;

                if (isTurnOn)
                {
                    SetValue = (UInt32)(ReadReuslt | 0x80);
                }
                else
                {
                    SetValue = (UInt32)(ReadReuslt & 0x7F);
                }

                Int16 WriteValue = (Int16)SetValue;

                PortIO.Inpout.Write(PageAddress, 0xFF);
                PortIO.Inpout.Write(PageAddress, 0x08);
                PortIO.Inpout.Write(IndexAddress, 0x10);
                PortIO.Inpout.Write(DataAddress, WriteValue);

            }

            // Writing 0xFF to the page port closes the access on both the success and the failure
            // path.
            PortIO.Inpout.Write(PageAddress, 0xFF);
        }

        /// <summary>
        /// Each channel goes to two registers: red to 0x12 and 0x15, green to 0x13 and 0x16, blue
        /// to 0x14 and 0x17.
        /// </summary>
        public void SetColor(Int16 r, Int16 g, Int16 b)
        {
            PortIO.Inpout.Write(PageAddress, 0xFF);

            PortIO.Inpout.Write(PageAddress, 0x08);
            PortIO.Inpout.Write(IndexAddress, 0x12);
            PortIO.Inpout.Write(DataAddress, r);
            PortIO.Inpout.Write(PageAddress, 0xFF);

            PortIO.Inpout.Write(PageAddress, 0x08);
            PortIO.Inpout.Write(IndexAddress, 0x15);
            PortIO.Inpout.Write(DataAddress, r);
            PortIO.Inpout.Write(PageAddress, 0xFF);

            PortIO.Inpout.Write(PageAddress, 0x08);
            PortIO.Inpout.Write(IndexAddress, 0x13);
            PortIO.Inpout.Write(DataAddress, g);
            PortIO.Inpout.Write(PageAddress, 0xFF);

            PortIO.Inpout.Write(PageAddress, 0x08);
            PortIO.Inpout.Write(IndexAddress, 0x16);
            PortIO.Inpout.Write(DataAddress, g);
            PortIO.Inpout.Write(PageAddress, 0xFF);

            PortIO.Inpout.Write(PageAddress, 0x08);
            PortIO.Inpout.Write(IndexAddress, 0x14);
            PortIO.Inpout.Write(DataAddress, b);
            PortIO.Inpout.Write(PageAddress, 0xFF);

            PortIO.Inpout.Write(PageAddress, 0x08);
            PortIO.Inpout.Write(IndexAddress, 0x17);
            PortIO.Inpout.Write(DataAddress, b);
            PortIO.Inpout.Write(PageAddress, 0xFF);
        }

        /// <summary>
        /// Reads only the first triple, 0x12-0x14, and returns White if any of the three reads
        /// fails. Each Int16 is cast to Byte, keeping its low 8 bits.
        /// </summary>
        public System.Windows.Media.Color GetColor()
        {
           PortIO.Inpout.Write(PageAddress, 0xFF);

           PortIO.Inpout.Write(PageAddress, 0x08);
           PortIO.Inpout.Write(IndexAddress, 0x12);
           Int16 reg_r, reg_g, reg_b;
           bool isSuccess = PortIO.Inpout.Read(DataAddress, out reg_r);
           PortIO.Inpout.Write(PageAddress, 0xFF);

           PortIO.Inpout.Write(PageAddress, 0x08);
           PortIO.Inpout.Write(IndexAddress, 0x13);
           isSuccess &= PortIO.Inpout.Read(DataAddress, out reg_g);
           PortIO.Inpout.Write(PageAddress, 0xFF);

           PortIO.Inpout.Write(PageAddress, 0x08);
           PortIO.Inpout.Write(IndexAddress, 0x14);
           isSuccess &= PortIO.Inpout.Read(DataAddress, out reg_b);
           PortIO.Inpout.Write(PageAddress, 0xFF);

           if (isSuccess)
           {
               return System.Windows.Media.Color.FromRgb((Byte)reg_r, (Byte)reg_g, (Byte)reg_b);
           }
           else
           {
               return System.Windows.Media.Colors.White;
           }
        }

        public void SetDualColor()
        {
            IsDualColor = true;
        }        

        public bool IsSupportDualColor()
        {
            return IsDualColor;
        }

        public bool IsSupportS3Mode()
        {
            return IsS3modeSupport;
        }


        /// <summary>
        /// Keeps bit 7, the S3 setting that SetS3Mode controls, and sets the low bits from the
        /// mode: Color 3, GradientColor 1, Breath 2. Example: a read of 0x83 switched to Breath
        /// writes 0x82.
        /// </summary>
        public void SWControl_SwitchMode(LEDBarLibrary.Interface.Mode mode)
        {
            Int16 ReadReuslt;
            UInt32 SetValue = 0x0;
            Int16 WriteValue = 0x0;

            PortIO.Inpout.Write(PageAddress, 0xFF);
            PortIO.Inpout.Write(PageAddress, 0x08);
            PortIO.Inpout.Write(IndexAddress, 0x10);
            
            bool isSuccess = PortIO.Inpout.Read(DataAddress, out ReadReuslt);
            
            if (isSuccess)
            {
                switch (mode)
                {
                    case LEDBarLibrary.Interface.Mode.Color:
                        SetValue = (UInt32)((ReadReuslt  & 0x80) | 0x03);
                        break;
                    case LEDBarLibrary.Interface.Mode.GradientColor:
                        SetValue = (UInt32)((ReadReuslt & 0x80) | 0x01);
                        break;
                    case LEDBarLibrary.Interface.Mode.Breath:
                        SetValue = (UInt32)((ReadReuslt & 0x80) | 0x02);
                        break;
                }

                // Any other mode leaves SetValue at 0, so 0x00 is written and bit 7 is cleared as
                // well.
                WriteValue = (Int16)SetValue;

                PortIO.Inpout.Write(PageAddress, 0xFF);
                PortIO.Inpout.Write(PageAddress, 0x08);
                PortIO.Inpout.Write(IndexAddress, 0x10);
                PortIO.Inpout.Write(DataAddress, WriteValue);
            }

            PortIO.Inpout.Write(PageAddress, 0xFF);

            
        }

        public bool CheckLED_SW_TAB()
        {
            return true;
        }

        /// <summary>
        /// True when the given date is on or after a fixed start date. An invalid date, such as
        /// month 13, makes the DateTime constructor throw, and the method returns false. The
        /// non-short-circuit | gives the same result as Compare &gt;= 0.
        /// </summary>
        public bool SupportLED_SW_TAB(short year, short mouth, short day)
        {
            bool result = false;  

            try
            {
                System.DateTime start = new System.DateTime(2015, 11, 18);
                System.DateTime dt = new DateTime(year, mouth, day);
                
                if (System.DateTime.Compare(dt,start) > 0 | System.DateTime.Compare(dt,start)==0 )
                {
                    result = true;
                }
            }
            catch (Exception)
            {

            }
            return result;
        }

        /// <summary>
        /// Zeros all six color registers, both triples, without touching the mode register.
        /// </summary>
        public void LEDoff()
        {
            PortIO.Inpout.Write(PageAddress, 0xFF);

            PortIO.Inpout.Write(PageAddress, 0x08);
            PortIO.Inpout.Write(IndexAddress, 0x12);
            PortIO.Inpout.Write(DataAddress, 0x00);
            PortIO.Inpout.Write(PageAddress, 0xFF);

            PortIO.Inpout.Write(PageAddress, 0x08);
            PortIO.Inpout.Write(IndexAddress, 0x13);
            PortIO.Inpout.Write(DataAddress, 0x00);
            PortIO.Inpout.Write(PageAddress, 0xFF);

            PortIO.Inpout.Write(PageAddress, 0x08);
            PortIO.Inpout.Write(IndexAddress, 0x14);
            PortIO.Inpout.Write(DataAddress, 0x00);
            PortIO.Inpout.Write(PageAddress, 0xFF);

            PortIO.Inpout.Write(PageAddress, 0x08);
            PortIO.Inpout.Write(IndexAddress, 0x15);
            PortIO.Inpout.Write(DataAddress, 0x00);
            PortIO.Inpout.Write(PageAddress, 0xFF);

            PortIO.Inpout.Write(PageAddress, 0x08);
            PortIO.Inpout.Write(IndexAddress, 0x16);
            PortIO.Inpout.Write(DataAddress, 0x00);
            PortIO.Inpout.Write(PageAddress, 0xFF);

            PortIO.Inpout.Write(PageAddress, 0x08);
            PortIO.Inpout.Write(IndexAddress, 0x17);
            PortIO.Inpout.Write(DataAddress, 0x00);
            PortIO.Inpout.Write(PageAddress, 0xFF);
        }

        /// <summary>
        /// Reads register 0x1E of page 0x06: 0 gives Red, 1 gives the fixed RGB below, and any
        /// other value or a failed read keeps the initial Red.
        /// </summary>
        public System.Windows.Media.Color CheckDefaultColor()
        {
            Int16 r;
            System.Windows.Media.Color setColor = System.Windows.Media.Colors.Red;

            PortIO.Inpout.Write(PageAddress, 0xFF);
            PortIO.Inpout.Write(PageAddress, 0x06);
            PortIO.Inpout.Write(IndexAddress, 0x1E);

            bool isSuccess = PortIO.Inpout.Read(DataAddress, out r);
            if (isSuccess)
            {
                switch (r)
                {
                    case 0:
                        setColor = System.Windows.Media.Colors.Red;
                        break;
                    case 1:
                        setColor = System.Windows.Media.Color.FromRgb(0x10, 0x00, 0XFF);
                        break;
                }

                
            }

            return setColor;
        }
    }
}
