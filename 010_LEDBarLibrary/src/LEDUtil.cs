/*
 * Gives callers a single static entry point to whichever LED controller this machine has. The
 * static constructor asks LEDFactory for both an ILED and an IMCU_LED; at most one is non-null.
 * Each public method forwards to the controller it serves after a null check. Most hardware calls
 * run inside a lock on lockObj plus LEDMutex, with Release in a finally block. They swallow
 * exceptions, so failures show only as default results such as white or false.
 */
using System;
using System.Windows.Media;
using LEDBarLibrary.Interface;
using Mode = LEDBarLibrary.Interface.Mode;
using Color = System.Windows.Media.Color;

namespace LEDBarLibrary
{
    public class LEDUtil
    {
        /// <summary>
        /// Set once by the static constructor and never replaced, so every support check reflects
        /// the model read at that time.
        /// </summary>
        static ILED Led;
        static IMCU_LED MCULed;
        /// <summary>
        /// Serializes hardware calls among threads of this process; LEDMutex is acquired inside
        /// this lock.
        /// </summary>
        static object lockObj;
        static LEDUtil()
        {
            lockObj = new object();
            Led = LEDFactory.newInstance();
            MCULed = LEDFactory.newMCUInstance();
        }
        public static bool IsSupport()
        {
            if (Led != null)
            {
                return true;
            }
            return false;
        }

        public static bool IsSupportMCU()
        {
            if (MCULed != null)
                return true;

            return false;
        }

        public static bool IsSupportDualColor()
        {
            if (Led == null)
                return false;

            // Called without the lock or LEDMutex.
            return Led.IsSupportDualColor();
        }

        public static bool IsSupportS3Mode()
        {
            if (Led == null)
                return false;

            return Led.IsSupportS3Mode();
        }

        public static void EnableSWControl()
        {
            if (Led == null)
                return;
            lock (lockObj)
            {
                try
                {
                    LEDMutex.Acquire();
                    Led.EnableSWControl();
                }
                catch
                { }
                finally
                {
                    LEDMutex.Release();
                }
            }
        }

        public static void SetS3Mode(bool isTurnOn)
        {
            if (Led == null)
                return;
            lock (lockObj)
            {
                try
                {
                    LEDMutex.Acquire();
                    Led.SetS3Mode(isTurnOn);
                }
                catch
                { }
                finally
                {
                    LEDMutex.Release();
                }
            }
        }

        /// <summary>
        /// Uses the ILED controller when both controllers exist, and the MCU one otherwise. The
        /// short values are passed through with no range check here.
        /// </summary>
        public static void SetColor(short r,short g, short b)
        {
            if (Led == null && MCULed == null)
                return;
            lock (lockObj)
            {

                try
                {
                    if (Led != null)
                    {
                        LEDMutex.Acquire();
                       Led.SetColor(r, g, b);
                    }
                    else if (MCULed != null)
                    {
                        
                        LEDMutex.Acquire();
                       MCULed.SetColor(r, g, b);
                    }
                }
                catch (Exception e)
                {
                    string es = e.Message;                                       
                }
                finally
                {
                    LEDMutex.Release();
                }

            }
        }

        /// <summary>
        /// Sets one LED's colour. Only the MCU controller supports this, so the call does nothing
        /// on machines with just an ILED controller.
        /// </summary>
        public static void DynamicSetColor(int lednum , Color colorset)
        {
            if (MCULed == null)
                return;

            lock(lockObj)
            {
                try
                {
                    if (MCULed != null)
                    {
                       
                        LEDMutex.Acquire();
                       MCULed.DynamicSetColor( lednum , colorset);
                    }
                }
                catch
                {

                }
                finally
                {
                    LEDMutex.Release();
                }
            }

        }


        public static Color GetColor()
        {
            // White is returned when there is no ILED controller, including on MCU-only machines,
            // or when the read throws.
            Color color =Colors.White;
            lock (lockObj)
            {

            try
            {
                if (Led != null)
                {
                    
                    LEDMutex.Acquire();
                    color = Led.GetColor();
                }
            }
            catch
            { }
            finally
            {
                LEDMutex.Release();
            }

                }


            return color;
        }

        /// <summary>
        /// Switches the effect through the ILED controller; MCULED_Mode is the MCU counterpart.
        /// </summary>
        public static void SWControl_SwitchMode(Mode Mode)
        {
            if (Led == null)
                return;
            lock (lockObj)
            {

            try
            {
                LEDMutex.Acquire();
                Led.SWControl_SwitchMode(Mode);
            }
            catch
            { }
            finally
            {
                LEDMutex.Release();
            }

            }

        }

        public static void MCULED_Mode(Mode Mode)
        {
            if (MCULed == null)
                return;

            lock (lockObj)
            {
                try
                {
                    LEDMutex.Acquire();

                    MCULed.SwitchMode(Mode);
                }
                catch
                {

                }
                finally
                {
                    LEDMutex.Release();
                }

            }

        }

        public static bool CheckLED_SW_TAB()
        {

            // False when there is no ILED controller or the check throws.
            bool bresult = false;
            lock (lockObj)
            {

                try
                {
                    
                    if (Led != null)
                    {
                        LEDMutex.Acquire();
                        bresult = Led.CheckLED_SW_TAB();
                    }
                }
                catch
                { }
                finally
                {
                    LEDMutex.Release();
                }

            }

            return bresult;
        }

        public static void LEDoff()
        {
            if (Led == null)
                return;
            lock (lockObj)
            {

            try
            {
                LEDMutex.Acquire();
                Led.LEDoff();
            }
            catch
            { }
            finally
            {
                LEDMutex.Release();
            }

            }
        }

        /// <summary>
        /// Forwards to the MCU controller without taking the lock or LEDMutex, and any exception it
        /// raises reaches the caller.
        /// </summary>
        public static void Init(bool isSupportVGA)
        {
            if (MCULed == null)
                return;

            MCULed.Init(isSupportVGA);
        }

        public static void TurnOffLED(bool S3modeOff)
        {

            if (MCULed == null)
                return;

            lock(lockObj)
            {
                try
                 {
                    LEDMutex.Acquire();
                    // S3modeOff is passed straight through to the MCU controller.
                    MCULed.TurnOffLED(S3modeOff);
                }
                catch
                {
                }
                finally
                {
                    LEDMutex.Release();
                }

            }

        }

        public static string GetChipType()
        {
            // Empty string when there is no MCU controller. This call also skips the lock and
            // LEDMutex.
            if (MCULed == null)
                return "";

            return MCULed.ChipType();
        }

        public static void PutPeak(int Peakvalue)
        {

            if (MCULed == null)
                return;

            lock(lockObj)
            {
                try
                {
                    LEDMutex.Acquire();
                    // Forwarded under the lock and LEDMutex like the other MCU calls; a failure is
                    // swallowed.
                    MCULed.PutPeak(Peakvalue);
                }
                catch
                {
                }
                finally
                {
                    LEDMutex.Release();
                }

            }
        }

        public static void KeepSetting()
        {
            if (MCULed == null)
                return;
            lock (lockObj)
            {

                try
                {
                    LEDMutex.Acquire();
                    MCULed.KeepSetting();
                }
                catch
                {
                }
                finally
                {
                    LEDMutex.Release();
                }
            }

        }


    }


}
