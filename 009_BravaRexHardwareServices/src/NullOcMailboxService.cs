namespace BravaRex.HardwareServices {
#region Public Classes

	/// <summary>
	/// This class implements a mailbox service that does nothing.
	/// </summary>
	public class NullOcMailboxService : IOcMailboxService {
		#region Constructor/Destructor

		/// <summary>
		/// Initializes a new instance of the <see cref="NullOcMailboxService"/> class.
		/// </summary>
		public NullOcMailboxService() {
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Returns 0 for every command; nothing is submitted.
		/// </summary>
		public uint ReadMailbox(byte command, byte param1, byte param2) {
			return 0;
		}

		public uint ReadMultiCoreMailbox(byte command, byte param1, byte param2, ulong affinity) {
			return 0;
		}

		/// <summary>
		/// A 0 completion code means success for callers, so every write appears to succeed.
		/// </summary>
		public uint WriteMailbox(ulong data, byte command, byte param1, byte param2) {
			return 0;
		}

		public uint ReadMailboxForCompletionCode(byte command, byte param1, byte param2) {
			return 0;
		}

		public uint WriteMultiCoreMailbox(ulong data, byte command, byte param1, byte param2, ulong affinity) {
			return 0;
		}

		#endregion
	}

#endregion
}
