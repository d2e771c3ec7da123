/*
 * Reads GPU core load as a whole percentage through OpenHardwareMonitor. Init builds a Computer
 * with only GPU reporting enabled, and leaves it null if that fails. GetValue opens it, refreshes
 * each GPU device and its sub-devices, reads the load sensor named "GPU Core", and then closes it
 * again in its finally block, so every call opens and closes the hardware anew. Init must run
 * before GetValue; otherwise the field stays null and every reading is 0.
 */
using System;

namespace GamingCenter.CtrlSystemMonitor
{
    public class GPUInfo
    {
        private OpenHardwareMonitor.Hardware.Computer m_computer;

        public void Init()
        {
            try
            {
                // Only the GPU group is enabled here, and the computer is not opened yet; GetValue
                // opens it on each call.
                m_computer = new OpenHardwareMonitor.Hardware.Computer { GPUEnabled = true };                
            }
            catch (Exception ) 
            { 
                m_computer = null;
            }
        }

        public void Close()
        {
            if (m_computer != null)
            {
                try
                {
                    m_computer.Close();
                }
                catch (Exception ) { }
                catch { }
            }
        }

        public int GetValue()
        {
            int value = 0;
            if (m_computer != null)
            {
                try
                {
                    // Opened on every call because the finally block below closes it after each
                    // reading.
                    m_computer.Open();

                    // Declared outside the device loop. With more than one GPU, the last matching
                    // device wins. A device whose sensor has no value reuses whatever an earlier
                    // device left here.
                    double dValue = 0;
                    foreach (var hardware in m_computer.Hardware)
                    {
                        if (hardware.HardwareType == OpenHardwareMonitor.Hardware.HardwareType.GpuNvidia
                            || hardware.HardwareType == OpenHardwareMonitor.Hardware.HardwareType.GpuAti)
                        {
                            // Refreshing the device and its sub-devices first is what gives the
                            // sensors below current values.
                            hardware.Update();
                            foreach (var subhardware in hardware.SubHardware)
                                subhardware.Update();

                            // Read Sensor Value
                            foreach (var sensor in hardware.Sensors)
                            {
                                if ((sensor.SensorType == OpenHardwareMonitor.Hardware.SensorType.Load)
                                    && sensor.Name.Equals("GPU Core"))
                                {
                                    if (sensor.Value.HasValue)
                                    {
                                        // Clamped into 0..100 and then truncated: 103.4 becomes
                                        // 100, and 57.8 becomes 57.
                                        dValue = sensor.Value.Value;
                                        if (dValue < 0)
                                            dValue = 0;
                                        else if (dValue > 100)
                                            dValue = 100;
                                    }

                                    value = (int)dValue;

                                    // Leaves only this device's sensor loop; the outer loop still
                                    // visits the remaining GPUs.
                                    break;
                                }                                
                            }
                        }
                    }
                
                }
                catch (Exception ) { }
                catch { }
                finally 
                {
                    // Runs even after an exception, so the hardware is always closed. A swallowed
                    // exception returns 0 or whatever value was set before it.
                    Close();                
                }
            }

            return value;
        }
    }
}
