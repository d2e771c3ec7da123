namespace BravaRex.HardwareServices {
	using System;
	using System.Collections.Generic;

#region Public Classes

	/// <summary>
	/// This class implements the platform services Msr service that does nothing.
	/// </summary>
	public class NullMsrService : IMsrService {
		#region Constructor/Destructor

		/// <summary>
		/// Initializes a new instance of the <see cref="NullMsrService"/> class.
		/// </summary>
		public NullMsrService() {
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the Version of the IOCBios.sys driver
		/// </summary>
		public string Version {
			// A fixed version string, so callers always get a non-empty value.
			get { return "0.0.0.0"; }
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Reads the msr bits given an address (as defined in <see cref="MsrAddress"/>).
		/// </summary>
		/// <param name="address">The address to read.</param>
		/// <returns>A byte that has the following bits set up accordingly: 0 = valid/invalid, 1 = locked/notlocked,
		/// 2 = manufacturer id, 3-10 = msr value.</returns>
		public ulong ReadRawMsr(ulong address) {
			return 0;
		}

		/// <summary>
		/// At this time, need to return a valid 4 value array of uints for the driver for the normal cases.
		/// </summary>
		/// <param name="cpuInfoType"></param>
		/// <returns></returns>
		public List<uint> ReadCpuInfo(uint cpuInfoType) {
			// Four zero entries, so callers can index every register value.
			return new List<uint> {0, 0, 0, 0};
		}

		/// <summary>
		/// At this time, need to return a valid 4 value array of uints for the driver for the normal cases.
		/// </summary>
		/// <param name="cpuFunctionInfoType"></param>
		/// <param name="cpuSubfunctionInfoType"></param>
		/// <returns></returns>
		public List<uint> ReadCpuInfoRetrieve(uint cpuFunctionInfoType, uint cpuSubfunctionInfoType) {
			// Same four-entry list as ReadCpuInfo.
			return new List<uint> {0, 0, 0, 0};
		}

		/// <summary>
		/// At this time, need to return a valid 4 value array of uints for the driver for the normal cases.
		/// </summary>
		/// <param name="affinity"></param>
		/// <param name="infoType"></param>
		/// <param name="infoParam"></param>
		/// <returns></returns>
		public CpuPerCoreIdResults ReadPerCoreCpuInfo(ulong affinity, int infoType, int infoParam) {
			return new CpuPerCoreIdResults();
		}

		/// <summary>
		/// Returns 0, the value OcMailboxService treats as a successful write.
		/// </summary>
		public uint WriteRawMsr(ulong address, ulong value) {
			return 0;
		}

		public MsrMultiCoreReadOutput ReadRawMultiCoreMsr(byte[] input) {
			return new MsrMultiCoreReadOutput();
		}

		public uint WriteRawMultiCoreMsr(uint address, ulong affinity, ulong andMask, ulong dataOrMask) {
			return 0;
		}

		#endregion
	}

#endregion
}
