/*
 * Reads and writes model-specific registers and CPU identification data through a driver wrapper,
 * using IOCTL codes built by DriverHelpers.CreateCode. Each operation serializes a request to
 * bytes and passes it to DeviceIoControl with an output buffer. Any non-zero driver result counts
 * as failure; otherwise the returned bytes are deserialized or parsed by hand. Public reads and
 * writes lock on the instance, so calls on one MsrService run one at a time over the shared
 * wrapper. Most run inside a SeSystemEnvironmentPrivilege elevation scope and rethrow failures as
 * DriverAccessException, while Version logs errors and returns an empty string.
 */
namespace BravaRex.HardwareServices {
	using System;
	using BravaRex.Common;
	using BravaRex.Common.Privileges;
	using System.Collections.Generic;

#region Public Delegates
#endregion

#region Public Enumerations
#endregion

#region Public Interfaces
#endregion

#region Public Classes

	/// <summary>
	/// This class implements the platform services MSR Read/Write service.
	/// </summary>
	public class MsrService : IMsrService {
		#region Constants

		#endregion

		#region Fields

		/// <summary>
		/// Driver wrapper
		/// </summary>
		private IDriverWrapper biosDriver;

		/// <summary>
		/// Driver version
		/// </summary>
		private string driverVersion;

		#endregion

		#region Constructor/Destructor

		/// <summary>
		/// Initializes a new instance of the <see cref="MsrService"/> class with the default driver wrapper.
		/// </summary>
		public MsrService() : this(IoC.Resolve<MsrDriverWrapper>()) {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MsrService"/> class.
		/// </summary>
		/// <param name="driver"></param>
		public MsrService(IDriverWrapper driver) {
			// The wrapper is kept for the object's lifetime, and every driver call in this class
			// goes through it.
			this.biosDriver = driver;
			// Empty marks the version as not yet read, and the Version getter queries the driver
			// for as long as it stays empty.
			this.driverVersion = string.Empty;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the Version of the IOCBios.sys driver
		/// </summary>
		public string Version {
			get {
				// The unlocked check lets later calls return the cached string without taking the
				// lock. The second check inside the lock stops two threads that both saw an empty
				// value from querying twice.
				if (string.IsNullOrEmpty(this.driverVersion)) {
					lock (this) {
						if (string.IsNullOrEmpty(this.driverVersion)) {
							// double-lock protected
							uint ioctl = DriverHelpers.CreateCode(0x801);
							long outputResult = 0;
							long result = 0;

							try {
								// Driver exceptions are logged and the result is marked as a
								// failure, so the version stays empty.
								result = this.biosDriver.DeviceIoControl(ioctl, out outputResult);
							}
							catch (Exception exception) {
								Log.LogError(
									exception + "Exception occurred querying driver for version");
								result = -1;
							}

							// Only a zero driver result fills the cache, so after a failure the
							// getter returns an empty string and queries again on the next call.
							if (result == 0)
							// driver returned success, parse version
							{
								// Each byte of the low 32 bits becomes one dotted part, high byte
								// first; for example 0x01020304 formats as 1.2.3.4.
								this.driverVersion =
									string.Format("{0}.{1}.{2}.{3}", (outputResult & 0xFF000000) >> 24,
										(outputResult & 0xFF0000) >> 16, (outputResult & 0xFF00) >> 8,
										(outputResult & 0xFF) >> 0); // major minor revision release
							}
						}
					}
				}

				return this.driverVersion;
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// From CPU Driver; Gets and returns the CPU information as defined by the input cpuInfoType.  If the
		/// operation is unsuccessful an exception will be thrown.
		/// </summary>
		/// <param name="cpuInfoType"></param>
		/// <returns>The cpu Info of size uint[4]</returns>
		public List<uint> ReadCpuInfo(uint cpuInfoType) {
			// Delegates with subfunction 0, so this call shares the lock, privilege scope and
			// error handling of ReadCpuInfoRetrieve.
			return this.ReadCpuInfoRetrieve(cpuInfoType, 0);
		}

		/// <summary>
		/// Sends a function and subfunction to the driver and returns up to four uint values, one
		/// for each 4-byte chunk the driver reports it wrote.
		/// </summary>
		public List<uint> ReadCpuInfoRetrieve(uint cpuFunctionInfoType, uint cpuSubfunctionInfoType) {
			lock (this) {
				try {
					string[] rights = new string[] {"SeSystemEnvironmentPrivilege"};

					// The elevation object is disposed when the using block ends, including when
					// the driver call throws.
					using (Privilege.ElevatePrivileges(rights)) {
						uint ioctl = DriverHelpers.CreateCode(0x90D);

						CpuIdReadRetrieve cpuReadRetrieve = new CpuIdReadRetrieve
							{FunctionInfoType = cpuFunctionInfoType, SubfunctionInfoType = cpuSubfunctionInfoType};
						byte[] inBuffer = StructSerializer.RawSerialize(cpuReadRetrieve);
						uint inBufferSize = (uint) inBuffer.Length;

						CpuIdReadRetrieve result = new CpuIdReadRetrieve();
						// The output buffer is sized from a serialized empty request, so it has
						// room for the struct that RawDeserialize reads back below.
						byte[] outBuffer = StructSerializer.RawSerialize(result);
						uint outBufferSize = (uint) outBuffer.Length;
						uint bytesReturned = 0;
						IntPtr overlap = IntPtr.Zero;

						long operationResult = this.biosDriver.DeviceIoControl(ioctl, inBuffer,
							inBufferSize, ref outBuffer, outBufferSize, ref bytesReturned, overlap);

						if (operationResult != 0) {
							Log.LogError("Non success returned from driver when attempting to ReadCpuInfoRetrieve");
							throw new DriverAccessException("Driver query failed for cpu info");
						}

						result = StructSerializer.RawDeserialize<CpuIdReadRetrieve>(outBuffer, 0);

						List<uint> cpuInfo = new List<uint>();
						// bytesReturned sets the list length, and each further value needs more
						// than another 4 bytes. So 8 returned bytes give CpuInfo0 and CpuInfo1,
						// and 0 bytes give an empty list.
						if (bytesReturned > 0) {
							cpuInfo.Add(result.CpuInfo0);
						}

						if (bytesReturned > 0x4) {
							cpuInfo.Add(result.CpuInfo1);
						}

						if (bytesReturned > 0x8) {
							cpuInfo.Add(result.CpuInfo2);
						}

						if (bytesReturned > 0xC) {
							cpuInfo.Add(result.CpuInfo3);
						}

						return cpuInfo;
					}
				}
				catch (Exception e) {
					// Any exception in the try, including the DriverAccessException thrown above,
					// is logged again and wrapped. Callers therefore get a DriverAccessException
					// whose inner exception holds the first failure.
					Log.LogError(e + "Exception occurred query ReadCpuInfoRetrieve from driver");
					throw new DriverAccessException("Fatal exception occurred querying ReadCpuInfoRetrieve from drvier",
						e);
				}
			}
		}

		/// <summary>
		/// Queries the driver for per core CPU id information
		/// </summary>
		/// <param name="affinity"></param>
		/// <param name="infoType"></param>
		/// <param name="infoParam"></param>
		/// <returns>per core CPU id results</returns>
		public CpuPerCoreIdResults ReadPerCoreCpuInfo(ulong affinity, int infoType, int infoParam) {
			lock (this) {
				try {
					string[] rights = new string[] {"SeSystemEnvironmentPrivilege"};

					using (Privilege.ElevatePrivileges(rights)) {
						uint ioctl = DriverHelpers.CreateCode(0x912);
						uint bytesReturned = 0;

						CpuPerCoreIdRead MsrRead = new CpuPerCoreIdRead
							{Affinity = affinity, InfoType = infoType, InfoParam = infoParam};
						byte[] inbuff = StructSerializer.RawSerialize(MsrRead);
						// 1032 bytes is what ConvertPerCoreCpuInfoOutput reads: an 8-byte affinity
						// plus 64 cores of four 4-byte values, 8 + 64 × 16.
						byte[] outBuff = new byte[1032];

						long result = this.biosDriver.DeviceIoControl(ioctl, inbuff,
							(uint) inbuff.Length, ref outBuff, (uint) outBuff.Length, ref bytesReturned, IntPtr.Zero);

						if (result != 0) {
							Log.LogError("Read Per Core CPU Id query to driver failed");
							throw new DriverAccessException("Per Core CPU Id Query Failed");
						}

						CpuPerCoreIdResults cpuResults = ConvertPerCoreCpuInfoOutput(outBuff);

						return cpuResults;
					}
				}
				catch (Exception e) {
					Log.LogError(e + "Exception occurred reading per core CPU info");
					throw new DriverAccessException("Per Core CPU Info Query Failure", e);
				}
			}
		}

		/// <summary>
		/// Queries the driver for MSR information
		/// </summary>
		/// <param name="address"></param>
		/// <returns>result of raw MSR read</returns>
		public ulong ReadRawMsr(ulong address) {
			lock (this) {
				try {
					string[] rights = new string[] {"SeSystemEnvironmentPrivilege"};

					using (Privilege.ElevatePrivileges(rights)) {
						uint ioctl = DriverHelpers.CreateCode(0x908);
						// RegisterId is a uint, so only the low 32 bits of address are sent to the
						// driver.
						MsrRead msrRead = new MsrRead {MsrByteRead = 0, RegisterId = (uint) address};
						uint bytesReturned = 0;
						IntPtr overlap = (IntPtr) 0;
						byte[] inbuff = StructSerializer.RawSerialize(msrRead);
						uint inBufferSize = (uint) inbuff.Length;
						MsrReadOutput result = new MsrReadOutput();
						byte[] outbuff = StructSerializer.RawSerialize(result);
						uint outBufferSize = (uint) outbuff.Length;

						long operationResult = this.biosDriver.DeviceIoControl(ioctl, inbuff,
							inBufferSize, ref outbuff, outBufferSize, ref bytesReturned, overlap);

						if (operationResult != 0) {
							Log.LogError("Read MSR query to driver failed for address: " + address);
							throw new DriverAccessException("MSR Query Failed");
						}

						result = StructSerializer.RawDeserialize<MsrReadOutput>(outbuff, 0);

						// Only the MsrByteResult field of the output struct reaches the caller.
						return result.MsrByteResult;
					}
				}
				catch (Exception e) {
					Log.LogError(e + "Exception occurred reading raw msr: " + address);
					throw new DriverAccessException("MSR Query Failure", e);
				}
			}
		}

		/// <summary>
		/// Writes the given value to the MSR at the given address
		/// </summary>
		/// <param name="address"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public uint WriteRawMsr(ulong address, ulong value) {
			uint result = 0;
			lock (this) {
				try {
					string[] rights = new string[] {"SeSystemEnvironmentPrivilege"};

					using (Privilege.ElevatePrivileges(rights)) {
						uint ioctl = DriverHelpers.CreateCode(0x90C);
						MsrWrite msrWrite = new MsrWrite {RegisterId = (uint) address, MsrByteWrite = value};

						uint bytesReturned = 0;
						byte[] inbuff = StructSerializer.RawSerialize(msrWrite);
						uint inBufferSize = (uint) inbuff.Length;
						// Serializing the uint result sizes the output buffer for one uint, the
						// type that RawDeserialize<uint> reads back below.
						byte[] outbuff = StructSerializer.RawSerialize(result);
						uint outBufferSize = (uint) outbuff.Length;

						long operationResult = this.biosDriver.DeviceIoControl(ioctl, inbuff,
							inBufferSize, ref outbuff, outBufferSize, ref bytesReturned, IntPtr.Zero);

						if (operationResult != 0) {
							Log.LogError("Write MSR query to driver failed for address: " + address + " and value: " +
							             value);
							throw new DriverAccessException("MSR Query Failed");
						}

						result = StructSerializer.RawDeserialize<uint>(outbuff, 0);

						// A non-zero value here is returned, not thrown; only a non-zero
						// DeviceIoControl result is treated as failure.
						return result;
					}
				}
				catch (Exception e) {
					Log.LogError(e + "Exception occurred writing raw msr: " + address + " with value: " + value);
					throw new DriverAccessException("MSR Query Failure", e);
				}
			}
		}

		/// <summary>
		/// Reads MSRs on multiple cores using the given raw driver input
		/// </summary>
		/// <param name="input"></param>
		/// <returns></returns>
		public MsrMultiCoreReadOutput ReadRawMultiCoreMsr(byte[] input) {
			lock (this) {
				try {
					uint ioctl = DriverHelpers.CreateCode(0x911);
					uint bytesReturned = 0;
					// 2072 bytes matches ConvertMultiCoreOutput: a 24-byte header plus 4 packages
					// × 64 cores × 8 bytes.
					byte[] outbuff = new byte[2072];

					// A null input returns an empty output object without calling the driver.
					if (input == null) {
						return new MsrMultiCoreReadOutput();
					}

					// The caller-built input bytes are sent unchanged, with their own length as
					// the input size.
					long operationResult = this.biosDriver.DeviceIoControl(ioctl,
						input, (uint) input.Length, ref outbuff, (uint) outbuff.Length, ref bytesReturned, IntPtr.Zero);

					if (operationResult != 0) {
						Log.LogError("Read Multi Core MSR query to driver failed");
						throw new DriverAccessException("Multi Core MSR Query Failed");
					}

					MsrMultiCoreReadOutput result = ConvertMultiCoreOutput(outbuff);

					return result;
				}
				catch (Exception e) {
					Log.LogError(e + "Exception occurred reading multi core msrs");
					throw new DriverAccessException("Multi Core MSR Query Failure", e);
				}
			}
		}

		/// <summary>
		/// Writes the MSR at the given address on the cores selected by the affinity
		/// </summary>
		/// <param name="address"></param>
		/// <param name="affinity"></param>
		/// <param name="andMask"></param>
		/// <param name="dataOrMask"></param>
		/// <returns></returns>
		public uint WriteRawMultiCoreMsr(uint address, ulong affinity, ulong andMask, ulong dataOrMask) {
			lock (this) {
				try {
					string[] rights = new string[] {"SeSystemEnvironmentPrivilege"};

					Log.LogInformation("About to elevate privileges prior to Multi Core MSR Write");

					using (Privilege.ElevatePrivileges(rights)) {
						uint ioctl = DriverHelpers.CreateCode(0x910);
						MsrMultiCoreWrite MsrWrite = new MsrMultiCoreWrite
							{Address = address, Affinity = affinity, AndMask = andMask, OrMask = dataOrMask};
						uint result = 0;
						uint bytesReturned = 0;
						byte[] inbuff = StructSerializer.RawSerialize(MsrWrite);
						uint inBufferSize = (uint) inbuff.Length;
						byte[] outbuff = StructSerializer.RawSerialize(result);
						uint outBufferSize = (uint) outbuff.Length;

						long operationResult = this.biosDriver.DeviceIoControl(ioctl, inbuff,
							inBufferSize, ref outbuff, outBufferSize, ref bytesReturned, IntPtr.Zero);

						if (operationResult != 0) {
							// The address is logged in hexadecimal here, unlike the decimal
							// address in the catch log below.
							Log.LogError("Write Multi Core MSR query to driver failed for address: " +
							             address.ToString("X"));
							throw new DriverAccessException("MSR Multi Core Query Failed");
						}

						// As in WriteRawMsr, the deserialized uint becomes the return value, and
						// only a non-zero DeviceIoControl result throws.
						result = StructSerializer.RawDeserialize<uint>(outbuff, 0);

						return result;
					}
				}
				catch (Exception e) {
					Log.LogError(e + "Exception occurred writing to multiple cores for raw msr: " + address);
					throw new DriverAccessException("MSR Multi Core Query Failure", e);
				}
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Converts the raw driver output of a multi core MSR read
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Assertion covers this.")]
		private static MsrMultiCoreReadOutput ConvertMultiCoreOutput(byte[] data) {
			Contract.Assert((data != null), "Provided data array must not be null");

			MsrMultiCoreReadOutput result;
			result = new MsrMultiCoreReadOutput();

			int dataLength = data.Length;
			// Package and core counts are fixed, so the result always has 4 × 64 values,
			// regardless of how many cores the machine has.
			int numPackages = 4;
			int numCores = 64;

			// The header holds three 8-byte values at offsets 0, 8 and 16, and per-core data
			// starts at offset 24.
			result.TickCount = BitConverter.ToUInt64(data, 0);
			result.TimeStamp = BitConverter.ToUInt64(data, 8);
			result.Affinity = BitConverter.ToUInt64(data, 16);
			result.MsrData = new ulong[numPackages][];

			for (int pack = 0; pack < numPackages; pack++) {
				result.MsrData[pack] = new ulong[numCores];

				for (int cpu = 0; cpu < numCores; cpu++) {
					// Packages follow one another at 512 bytes each, with cores 8 bytes apart
					// inside a package. For pack 1, cpu 2 the offset is 2×8 + 24 + 8×64×1 = 552.
					// The last value, pack 3 cpu 63, starts at 2064 and ends at the 2072-byte
					// buffer end.
					int offset = cpu * 8 + 24 + (8 * numCores * pack);

					// The check covers only the start offset; BitConverter.ToUInt64 itself throws
					// if fewer than 8 bytes remain from there.
					Contract.Assert((offset < dataLength), "Current offset must be within the data's boundaries");

					result.MsrData[pack][cpu] = BitConverter.ToUInt64(data, offset);
				}
			}

			return result;
		}

		/// <summary>
		/// Converts the raw driver output of a per core CPU id read
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Assertion covers this.")]
		private static CpuPerCoreIdResults ConvertPerCoreCpuInfoOutput(byte[] data) {
			Contract.Assert((data != null), "Provided data array must not be null");

			CpuPerCoreIdResults result;
			result = new CpuPerCoreIdResults();

			int dataLength = data.Length;
			int numCores = 64;

			result.Affinity = BitConverter.ToUInt64(data, 0);
			result.CpuInfo = new CpuPerCoreInfo[numCores];

			// After the 8-byte affinity each core takes 16 bytes, so core n starts at 8 + 16n;
			// core 63 starts at 1016 and ends at 1032.
			int offset = 8;
			int chunkSize = 4;
			for (int cpu = 0; cpu < numCores; cpu++) {
				// The check requires all four values of the current core to fit before any of them
				// is read.
				Contract.Assert((offset + (chunkSize * 4)) <= dataLength,
					"Current offset must be within the data's boundaries");

				// Values are read as signed Int32, unlike the uint list that ReadCpuInfoRetrieve
				// returns.
				result.CpuInfo[cpu].CpuInfo0 = BitConverter.ToInt32(data, offset);
				offset += chunkSize;
				result.CpuInfo[cpu].CpuInfo1 = BitConverter.ToInt32(data, offset);
				offset += chunkSize;
				result.CpuInfo[cpu].CpuInfo2 = BitConverter.ToInt32(data, offset);
				offset += chunkSize;
				result.CpuInfo[cpu].CpuInfo3 = BitConverter.ToInt32(data, offset);
				offset += chunkSize;
			}

			// All 64 entries are filled from the buffer, whatever affinity was requested.
			return result;
		}

		#endregion
	}

#endregion
}
