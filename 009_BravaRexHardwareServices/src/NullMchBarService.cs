namespace BravaRex.HardwareServices {
	using System;
	using BravaRex.Common;
#region Public Classes

	/// <summary>
	/// This class implements a null version of the MCHBAR service.
	/// </summary>
	public class NullMchbarService : IMchBarService {
		#region Constructor/Destructor

		/// <summary>
		/// Initializes a new instance of the <see cref="NullMchbarService"/> class.
		/// </summary>
		public NullMchbarService() {
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Reads in the data of the Memory Base Controller in the given offset (as defined in <see cref="MchBarOffset"/>).
		/// </summary>
		/// <param name="offset">The offset to read.</param>
		/// <param name="dataWidthInBytes"></param>
		/// <returns>The data of the MCHBAR in the given offset.</returns>
		public uint ReadMchBarOffset(MchBarOffset offset, uint dataWidthInBytes) {
			// Only the system agent temperature target has a non-zero value, 0xFF; every other
			// offset reads as 0.
			if (offset == MchBarOffset.SystemAgentTempTarget) {
				return 0xFF;
			}

			return 0;
		}

		/// <summary>
		/// Nothign to write! 
		/// </summary>
		/// <param name="offset"></param>
		/// <param name="value"></param>
		/// <param name="dataWidthInBytes"></param>
		/// <returns></returns>
		public uint WriteMchBarOffset(MchBarOffset offset, uint value, uint dataWidthInBytes) {
			Log.LogInformation("WriteMchbarOffset called for offset: " + offset + " for value: " + value);
			return 0;
		}

			#endregion
	}

#endregion
}
