/*
 * Records every call made through the ACPI hardware service interface while forwarding it
 * unchanged to the wrapped service given to the constructor. Each method follows the same pattern.
 * It builds an AcpiMethodCallRecord with the call type, local timestamp and inputs, calls the
 * inner service, and copies the outputs or the exception into the record. It then appends the
 * record to the shared list in a finally block. Failed calls are therefore recorded before the
 * original exception is rethrown with `throw;`.
 */
using System;
using System.Collections.Generic;

using BravaRex.Common;

namespace BravaRex.HardwareServices
{
    public class AcpiHardwareSvcRecorder : IAcpiHardwareService, IAcpiHardwareRecording
    {
        private readonly IAcpiHardwareService hardwareService;

        #region IAcpiHardwareRecording

        /// <summary>
        /// Records are appended in call order. Failed calls land here alongside successful ones.
        /// </summary>
        private readonly List<AcpiMethodCallRecord> acpiCallRecords = new List<AcpiMethodCallRecord>();

        /// <summary>
        /// Returns the live list rather than a copy, so readers see later calls as they arrive and
        /// can also clear or edit the history.
        /// </summary>
        public IList<AcpiMethodCallRecord> AcpiHardwareRecord
        {
            get { return this.acpiCallRecords; }
        }

        #endregion

        public AcpiHardwareSvcRecorder(IAcpiHardwareService hardwareSvc)
        {
            Contract.Assert(hardwareSvc != null, "Provided hardware service must not be null");

            this.hardwareService = hardwareSvc;

            Log.LogImportant("ACPI Hardware Service Recorder Created and Initialized");
        }


        public void GetAvailableControls(out uint errorCode, out byte[] outBuffer)
        {
            // These out parameters are preset because the DriverAccessException handler reads
            // them, and C# does not treat them as definitely assigned inside a catch. If the inner
            // call throws, the handler sees whatever the inner service wrote through the shared
            // reference before throwing, or else 0 and null.
            errorCode = 0;
            outBuffer = null;

            var record = new AcpiMethodCallRecord
            {
                MethodCall = AcpiMethodCallType.GetAvailableControls,
                TimeStamp = DateTime.Now
            };

            try
            {
                hardwareService.GetAvailableControls(out errorCode, out outBuffer);
                record.ReturnValue = outBuffer;
                record.ErrorCode = errorCode;
            }
            catch (DriverAccessException ex)
            {
                // For driver failures, the driver's status code is kept alongside any partial
                // outputs. Other exceptions keep only the exception object.
                record.StatusCode = (long)ex.StatusCode;
                record.ReturnValue = outBuffer;
                record.ErrorCode = errorCode;
                record.ExceptionThrown = ex;
                throw;
            }
            catch (Exception ex)
            {
                record.ExceptionThrown = ex;
                throw;
            }
            finally
            {
                // Runs on both the success and the rethrow paths, so the history gets exactly one
                // record per call.
                this.acpiCallRecords.Add(record);
            }
        }


        public void GetSupportedDiscreteValues(uint implementationType, out uint errorCode, out byte[] outBuffer)
        {
            errorCode = 0;
            outBuffer = null;

            var record = new AcpiMethodCallRecord
            {
                MethodCall = AcpiMethodCallType.GetSupportedDiscreteValues,
                TimeStamp = DateTime.Now,
                ImplementationType = implementationType
            };

            try
            {
                hardwareService.GetSupportedDiscreteValues(implementationType, out errorCode, out outBuffer);
                record.ReturnValue = outBuffer;
                record.ErrorCode = errorCode;
            }
            catch (DriverAccessException ex)
            {
                record.StatusCode = (long)ex.StatusCode;
                record.ReturnValue = outBuffer;
                record.ErrorCode = errorCode;
                record.ExceptionThrown = ex;
                throw;
            }
            catch (Exception ex)
            {
                record.ExceptionThrown = ex;
                throw;
            }
            finally
            {
                this.acpiCallRecords.Add(record);
            }
        }


        public void GetXmpData(uint profileId, out uint errorCode, out byte[] outBuffer)
        {
            errorCode = 0;
            outBuffer = null;

            // The profile id argument is stored in the record's ProfileType field.
            var record = new AcpiMethodCallRecord
            {
                MethodCall = AcpiMethodCallType.GetXmpData,
                TimeStamp = DateTime.Now,
                ProfileType = profileId
            };

            try
            {
                hardwareService.GetXmpData(profileId, out errorCode, out outBuffer);
                record.ReturnValue = outBuffer;
                record.ErrorCode = errorCode;
            }
            catch (DriverAccessException ex)
            {
                record.StatusCode = (long)ex.StatusCode;
                record.ErrorCode = errorCode;
                record.ReturnValue = outBuffer;
                record.ExceptionThrown = ex;
                throw;
            }
            catch (Exception ex)
            {
                record.ExceptionThrown = ex;
                throw;
            }
            finally
            {
                this.acpiCallRecords.Add(record);
            }
        }


        public uint GetSmiCommandValue()
        {
            var record = new AcpiMethodCallRecord
            {
                MethodCall = AcpiMethodCallType.GetSmiCommandValue,
                TimeStamp = DateTime.Now
            };


            // This local is left unassigned here. The compiler accepts the return below because
            // every catch path rethrows, so the return runs only after the try block succeeds.
            uint rawValue;

            try
            {
                rawValue = hardwareService.GetSmiCommandValue();

                // A uint result is stored as its four bytes in machine byte order. For example,
                // 0x12345678 becomes 78 56 34 12 on a little-endian machine.
                record.ReturnValue = BitConverter.GetBytes(rawValue);

            }
            catch (DriverAccessException ex)
            {
                record.StatusCode = (long)ex.StatusCode;
                record.ExceptionThrown = ex;
                throw;
            }
            catch (Exception ex)
            {
                record.ExceptionThrown = ex;
                throw;
            }
            finally
            {
                this.acpiCallRecords.Add(record);
            }
            return rawValue;
        }


        public void GetSmiPhysicalAddress(out uint errorCode, out uint physicaladdress)
        {
            // Unlike the other out-parameter methods, this one does not preset its outputs or
            // record the error code. Only the physical address bytes are kept.
            var record = new AcpiMethodCallRecord
            {
                MethodCall = AcpiMethodCallType.GetSmiPhysicalAddress,
                TimeStamp = DateTime.Now
            };

            try
            {
                hardwareService.GetSmiPhysicalAddress(out errorCode, out physicaladdress);
                record.ReturnValue = BitConverter.GetBytes(physicaladdress);
            }
            catch (DriverAccessException ex)
            {
                record.StatusCode = (long)ex.StatusCode;
                record.ExceptionThrown = ex;
                throw;
            }
            catch (Exception ex)
            {
                record.ExceptionThrown = ex;
                throw;
            }
           finally
            {
                this.acpiCallRecords.Add(record);
            }
        }


        public byte[] Read(uint implementationType, out uint errorCode)
        {
            errorCode = 0;

            var record = new AcpiMethodCallRecord
            {
                MethodCall = AcpiMethodCallType.Read,
                TimeStamp = DateTime.Now,
                ImplementationType = implementationType
            };

            try
            {
                // The record keeps the same array instance that is returned to the caller, so
                // later changes the caller makes to it also appear in the history.
                record.ReturnValue = hardwareService.Read(implementationType, out errorCode);
                record.ErrorCode = errorCode;
            }
            catch (DriverAccessException ex)
            {
                record.StatusCode = (long)ex.StatusCode;
                record.ExceptionThrown = ex;
                throw;
            }
            catch (Exception ex)
            {
                record.ExceptionThrown = ex;
                throw;
            }
            finally
            {
                this.acpiCallRecords.Add(record);
            }
            return record.ReturnValue;
        }


        public uint Write(uint implementationType, uint value, out uint errorCode)
        {
            errorCode = 0;
            var record = new AcpiMethodCallRecord
            {
                MethodCall = AcpiMethodCallType.Write,
                TimeStamp = DateTime.Now,
                ImplementationType = implementationType,
                WriteValue = value
            };

            uint returnValue;
            // Write has a single catch block, so a DriverAccessException from Write leaves
            // StatusCode unset. The error code is not copied into the record either.
            try
            {
                returnValue = hardwareService.Write(implementationType, value, out errorCode);
                record.ReturnValue = BitConverter.GetBytes(returnValue);
            }
            catch (Exception ex)
            {
                record.ExceptionThrown = ex;
                throw;
            }
            finally
            {
                this.acpiCallRecords.Add(record);
            }

            return returnValue;
        }


        /// <summary>
        /// Follows the same pattern as GetSmiCommandValue, recording the version as four bytes.
        /// </summary>
        public uint GetInterfaceVersion()
        {
            var record = new AcpiMethodCallRecord
            {
                MethodCall = AcpiMethodCallType.GetInterfaceVersion,
                TimeStamp = DateTime.Now
            };

            uint rawValue;
            try
            {
                rawValue = hardwareService.GetInterfaceVersion();

                record.ReturnValue = BitConverter.GetBytes(rawValue);
            }
            catch (DriverAccessException ex)
            {
                record.StatusCode = (long)ex.StatusCode;
                record.ExceptionThrown = ex;
                throw;
            }
            catch (Exception ex)
            {
                record.ExceptionThrown = ex;
                throw;
            }
            finally
            {
                this.acpiCallRecords.Add(record);
            }
            return rawValue;
        }
    }
}
