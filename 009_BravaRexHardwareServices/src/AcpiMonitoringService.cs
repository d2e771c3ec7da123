using System;

namespace BravaRex.HardwareServices
{
    #region Using Directives

    using BravaRex.Common;
    using BravaRex.Common.Privileges;

    #endregion

    /// <summary>
    /// Reads sensor data from the ACPI driver through device I/O control codes. Each sensor read is
    /// a two-pass query: first the monitor count, then a buffer sized for that count.
    /// </summary>
    public class AcpiMonitoringService : IAcpiMonitoringService
    {
        #region Constants and Fields

        /// <summary>
        /// Declared but not referenced by the methods shown.
        /// </summary>
        private const long StatusBufferOverflow = 234;
        private const long StatusSuccess = 0;

        /// <summary>
        ///   The ACPI driver reference.
        /// </summary>
        private IDriverWrapper acpiDriver;

        #region Driver control codes

        /// <summary>
        /// Every code uses device type 34 with the function numbers shown, plus zero method and
        /// access. The values must match what the driver expects.
        /// </summary>
        private readonly uint ctlCodeGetSamplingPeriod = DriverHelpers.CTL_CODE(34, 2048, 0, 0);
        private readonly uint ctlCodeGetTemperatureData = DriverHelpers.CTL_CODE(34, 2050, 0, 0);
        private readonly uint ctlCodeGetTempMonitorCount = DriverHelpers.CTL_CODE(34, 2053, 0, 0);
        private readonly uint ctlCodeGetVoltageData = DriverHelpers.CTL_CODE(34, 2051, 0, 0);
        private readonly uint ctlCodeGetVoltMonitorCount = DriverHelpers.CTL_CODE(34, 2052, 0, 0);
        private readonly uint ctlCodeGetFanSpeedData = DriverHelpers.CTL_CODE(34, 2059, 0, 0);
        private readonly uint ctlCodeGetFanMonitorCount = DriverHelpers.CTL_CODE(34, 2060, 0, 0);
        #endregion

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AcpiMonitoringService"/> class.
        /// </summary>
        /// <param name="driverWrapper">The driver wrapper.</param>
        public AcpiMonitoringService(IDriverWrapper driverWrapper)
        {
            // Fail at construction rather than on the first driver call.
            Contract.Assert(driverWrapper != null, "Provided driver wrapper must not be null");

            acpiDriver = driverWrapper;
        }

        #endregion

        #region Public Methods

        public byte[] GetTemperatureSensorData()
        {
            // Every failure, including the DriverAccessException thrown inside, is wrapped again
            // here. Callers therefore see the driver status only as the inner exception.
            try
            {
                // Acquire required privilege, by default impersonation is not enabled.
                using (var privilege = Privilege.ElevatePrivileges(new[] { "SeSystemEnvironmentPrivilege" }))
                {
                    // ID12956166-3 - Allocate 8 byte buffer to contain with sample count and number of monitors
                    // This avoids a Null dereference in DeviceIoControl
                    var bufferOut = new byte[8];

                    // Get Temperature monitor instance count
                    var driverStatus = acpiDriver.DeviceIoControl(ctlCodeGetTempMonitorCount, null, ref bufferOut);

                    if (driverStatus != StatusSuccess)
                    {
                        Log.LogError("Non success status occurred while retrieving number of temperature monitors: " + driverStatus);
                        throw new DriverAccessException(string.Format("GetTemperatureSensorData failed with driver status code {0}", driverStatus), driverStatus);

                    }

                    // The count is the second 32-bit field of the 8-byte header; the first field
                    // holds the sample count.
                    var monitorCount = (uint)BitConverter.ToInt32(bufferOut, 4);

                    // Now we can allocate the byte buffer required to hold our temperature monitor data.
                    var bufferSizeRequired = (8u + (16u * monitorCount));

                    // Validation
                    Contract.Assert(monitorCount >= 0, "Number of monitors should be zero or higher.");
                    // Checks the computed size against the count. 16u * monitorCount wraps for
                    // counts of 0x10000000 and above, so a very large count from the driver would
                    // not produce a buffer that matches it.
                    Contract.Assert(bufferSizeRequired >= (16u * monitorCount), "Output buffer size must be large enough to the number of monitors specified.");

                    // Allocate size for sample count, monitor count and each Temperature monitors memory
                    bufferOut = new byte[bufferSizeRequired];

                    // Retrieve Temperature Monitors
                    driverStatus = acpiDriver.DeviceIoControl(ctlCodeGetTemperatureData, null, ref bufferOut);
                    // The data buffer keeps the same 8-byte header, then 16 bytes per monitor. For
                    // example, 3 monitors need 8 + 48 = 56 bytes.
                    if (driverStatus != StatusSuccess)
                    {
                        Log.LogError("Non success status occurred while retrieving temperature monitors: " + driverStatus);
                        throw new DriverAccessException(string.Format("GetTemperatureSensorData failed with driver status code {0}", driverStatus), driverStatus);
                    }

                    // Returns the raw buffer including the header; parsing is left to the caller.
                    return bufferOut;
                }
            }
            catch (Exception ex)
            {
                Log.LogError(ex + "Exception occurred retrieving temperature monitor data from ACPI driver");
                throw new DriverAccessException("Fatal exception occurred retrieving temperature monitor data from ACPI driver", ex);
            }
        }

        /// <summary>
        /// Same two-pass layout as the temperature read, with an 8-byte header and 16 bytes per
        /// voltage monitor.
        /// </summary>
        public byte[] GetVoltageSensorData()
        {
            try
            {
                // Acquire required privilege, by default impersonation is not enabled.
                using (var privilege = Privilege.ElevatePrivileges(new[] { "SeSystemEnvironmentPrivilege" }))
                {
                    // ID12956166-3 - Allocate 8 byte buffer to contain with sample count and number of monitors
                    // This avoids a Null dereference in DeviceIoControl
                    var bufferOut = new byte[8];

                    // Get Voltage monitor count
                    long driverStatus = acpiDriver.DeviceIoControl(ctlCodeGetVoltMonitorCount, null, ref bufferOut);

                    if (driverStatus != StatusSuccess)
                    {
                        Log.LogError("Non success status occurred while retrieving number of voltage monitors: " + driverStatus);
                        throw new DriverAccessException(string.Format("GetVoltageSensorData failed with driver status code {0}", driverStatus), driverStatus);
                    }

                    // The monitor count sits at byte offset 4, after the sample count.
                    var monitorCount = (uint)BitConverter.ToInt32(bufferOut, 4);

                    // Now we can allocate the byte buffer required to hold our voltage monitor data.
                    var bufferSizeRequired = (8u + (16u * monitorCount));

                    // Validation
                    Contract.Assert(monitorCount >= 0, "Number of monitors should be zero or higher.");
                    Contract.Assert(bufferSizeRequired >= (16u * monitorCount), "Output buffer size must be large enough to the number of monitors specified.");

                    // Allocate size for sample count, monitor count and each voltage monitors memory
                    bufferOut = new byte[bufferSizeRequired];

                    // Retrieve Voltage Monitors
                    driverStatus = acpiDriver.DeviceIoControl(ctlCodeGetVoltageData, null, ref bufferOut);
                    if (driverStatus != StatusSuccess)
                    {
                        Log.LogError("Non success status occurred while retrieving voltage monitors: " + driverStatus);
                        throw new DriverAccessException(string.Format("GetVoltageSensorData failed with driver status code {0}", driverStatus), driverStatus);
                    }

                    return bufferOut;
                }
            }
            catch (Exception ex)
            {
                Log.LogError(ex + "Exception occurred retrieving voltage monitor data from ACPI driver");
                throw new DriverAccessException("Fatal exception occurred retrieving voltage monitor data from ACPI driver", ex);
            }
        }

        /// <summary>
        /// Same two-pass layout, with 16 bytes per fan monitor.
        /// </summary>
        public byte[] GetFanSensorData()
        {
            try
            {
                // Acquire required privilege, by default impersonation is not enabled.
                using (var privilege = Privilege.ElevatePrivileges(new[] { "SeSystemEnvironmentPrivilege" }))
                {
                    // ID12956166-3 - Allocate 8 byte buffer to contain with sample count and number of monitors
                    // This avoids a Null dereference in DeviceIoControl
                    var bufferOut = new byte[8];

                    // Get FanSpeed monitor count
                    long driverStatus = acpiDriver.DeviceIoControl(ctlCodeGetFanMonitorCount, null, ref bufferOut);

                    if (driverStatus != StatusSuccess)
                    {
                        Log.LogError("Non success status occurred while retrieving number of fan speed monitors: " + driverStatus);
                        throw new DriverAccessException(string.Format("GetFanSensorData failed with driver status code {0}", driverStatus), driverStatus);
                    }

                    // A count of zero is valid and yields an 8-byte, header-only result.
                    var monitorCount = (uint)BitConverter.ToInt32(bufferOut, 4);

                    // Now we can allocate the byte buffer required to hold our Fan Speed monitor data.
                    var bufferSizeRequired = (8u + (16u * monitorCount));


                    // Validation
                    Contract.Assert(monitorCount >= 0, "Number of monitors should be zero or higher.");
                    Contract.Assert(bufferSizeRequired >= (16u * monitorCount), "Output buffer size must be large enough to the number of monitors specified.");

                    // Allocate size for sample count, monitor count and each Fan Speed monitors memory
                    bufferOut = new byte[bufferSizeRequired];

                    // Retrieve Fan Speed Monitors
                    driverStatus = acpiDriver.DeviceIoControl(ctlCodeGetFanSpeedData, null, ref bufferOut);
                    if (driverStatus != StatusSuccess)
                    {
                        Log.LogError("Non success status occurred while retrieving fan speed monitors: " + driverStatus);
                        throw new DriverAccessException(string.Format("GetFanSensorData failed with driver status code {0}", driverStatus), driverStatus);
                    }

                    return bufferOut;
                }
            }
            catch (Exception ex)
            {
                Log.LogError(ex + "Exception occurred retrieving fan speed monitor data from ACPI driver");
                throw new DriverAccessException("Fatal exception occurred retrieving fan speed monitor data from ACPI driver", ex);
            }
        }

        /// <summary>
        /// A single pass; the driver fills a 4-byte period read back as a uint.
        /// </summary>
        public uint GetSamplingPeriod()
        {
            try
            {
                // Acquire required privilege, by default impersonation is not enabled.
                using (var privilege = Privilege.ElevatePrivileges(new[] { "SeSystemEnvironmentPrivilege" }))
                {
                    // Allocate 4 byte buffer
                    var bufferOut = new byte[4];


                    // Get Sampling Period
                    long driverStatus = acpiDriver.DeviceIoControl(ctlCodeGetSamplingPeriod, null, ref bufferOut);
                    if (driverStatus != StatusSuccess)
                    {
                        Log.LogError("Non Success status occurred calling get monitor sampling period: " + driverStatus);
                        throw new DriverAccessException(string.Format("GetSamplingPeriod failed with driver status code {0}", driverStatus), driverStatus);
                    }

                    // The bytes are read in platform byte order.
                    return BitConverter.ToUInt32(bufferOut, 0);
                }
            }
            catch (Exception ex)
            {
                Log.LogError(ex + "Exception occurred retrieving sampling period from ACPI driver");
                throw new DriverAccessException("Fatal exception occurred retrieving sampling period from ACPI driver", ex);
            }
        }
        #endregion
    }
}
