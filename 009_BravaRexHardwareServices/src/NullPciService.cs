namespace BravaRex.HardwareServices {
	using System;
	using BravaRex.Common;
	using BravaRex.Common.Privileges;

#region Public Delegates
#endregion

#region Public Enumerations
#endregion

#region Public Interfaces
#endregion

#region Public Classes

	/// <summary>
	/// This class implements the null version of the pci service.
	/// </summary>
	public class NullPciService : IPciHardwareService {
		#region Constructor/Destructor

		/// <summary>
		/// Initializes a new instance of the <see cref="NullPciService"/> class.
		/// </summary>
		public NullPciService() {
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Every PCI read yields 0.
		/// </summary>
		public UInt64 ReadPciData(PciAddress address) {
			return 0;
		}

		public uint WritePciData(PciAddress address, UInt64 value) {
			// Writes are only logged, and 0 is returned.
			Log.LogInformation("WritePciData called for {0} for value {1}", address, value);
			return 0;
		}

		#endregion
	}

#endregion
}
