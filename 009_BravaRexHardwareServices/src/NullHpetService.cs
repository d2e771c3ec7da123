namespace BravaRex.HardwareServices {
	using BravaRex.Common;

#region Public Classes

	/// <summary>
	/// This class implements a null version of the HPET service.
	/// </summary>
	public class NullHpetService : IHpetService {
		#region Constructor/Destructor

		/// <summary>
		/// Initializes a new instance of the <see cref="NullHpetService"/> class.
		/// </summary>
		public NullHpetService() {
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Reads the HPET data in the given offset (as defined in <see cref="HpetOffset"/>).
		/// </summary>
		/// <param name="offset">The offset to read.</param>
		/// <param name="dataWidthInBytes"></param>
		/// <returns>The data of given HPET offset.</returns>
		public byte[] ReadHpetOffset(HpetOffset offset, uint dataWidthInBytes) {
			// Returns null rather than an empty array, so callers must handle null.
			return null;
		}

		/// <summary>
		/// HPET service that does nothing
		/// </summary>
		public uint WriteHpetOffset(HpetOffset offset, ulong value, uint dataWidthInBytes) {
			// Writes are only logged, and 0 is returned as the result.
			Log.LogInformation("WriteHpetOffset called for offset: " + offset + " for value: " + value);
			return 0;
		}

		#endregion
	}

#endregion
}
