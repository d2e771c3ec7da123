namespace BravaRex.HardwareServices {
	using System;
	using System.Threading;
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
	/// This class implements the mailbox service.
	/// </summary>
	public class OcMailboxService : IOcMailboxService, IDisposable {
		/// <summary>
		/// Values of this enum are not referenced anywhere in this class; the type only names the
		/// request kinds.
		/// </summary>
		private enum GfxResetRequestType : uint {
			NewRequest = 0x1,
			DeleteCurrPendingRequestIfOne = 0x2
		}

		/// <summary>
		/// IOCTL used for OC Mailbox
		/// </summary>
		private const uint OcMailBoxIoctl = 0x917;

		/// <summary>
		/// IOCTL used to perform GFX driver reset requests from the core segment
		/// </summary>
		private const uint GfxDriverResetRequestIoctl = 0x920;

		/// <summary>
		/// Windows error code for OverlappedResult when callback recieves no information ERROR_IO_PENDING
		/// </summary>
		private const long ErrorIOPendingCode = 997L;

		/// <summary>
		/// Error code for denied access.
		/// </summary>
		private const uint AccessDeniedCode = 0x5;

		/// <summary>
		/// Windows error code for OVERLAPPED Operation not complete yet ERROR_IO_INCOMPLETE
		/// </summary>
		private const uint ErrorIOIncomplete = 996;

		/// <summary>
		/// Windows error code for aborted operation (thread stopped before I/O completed) ERROR_OPERATION_ABORTED
		/// </summary>
		private const uint ErrorOperationAborted = 995;

		/// <summary>
		/// The OcMailBox address
		/// </summary>
		private const uint OcMailBoxAddress = 0x150;

		/// <summary>
		/// This field must be zero
		/// </summary>
		private const byte Reserved = 0x80;

		/// <summary>
		/// Time to wait on notification from driver that busy bit has cleared
		/// </summary>
		private const int ReadyBusyBitWaitTimeout = 0x64;

		/// <summary>
		/// Time for thread to sleep while polling readybusy bit
		/// </summary>
		private const int ReadyBusyPollThreadSleepDuration = 0x1;

		/// <summary>
		/// Number of times to retry polling readybusy bit
		/// </summary>
		private const int ReadyBusyMaxPollCount = 0x5;

		/// <summary>
		/// This field must be zero
		/// </summary>
		private const ulong ReservedUlong = 0x8000000000000000;

		/// <summary>
		/// Used to mask the 5 valid bits on AVX_CONTROL mailbox writes
		/// </summary>
		private const ulong AvxControlWriteMask = 0xFFFFFFFFFFFFFFE0;

		/// <summary>
		/// Driver wrapper
		/// </summary>
		private IDriverWrapper biosDriver;

		/// <summary>
		/// Msr service
		/// </summary>
		private IMsrService msrService;

		/// <summary>
		/// Ready busy bit
		/// </summary>
		private ReadBusyBit readyBusyBit;

		/// <summary>
		/// OcMailbox responses
		/// </summary>
		private struct MailboxResponse {
			/// <summary>
			/// Bits 32 to 39 of the mailbox register after the command finishes; zero means success
			/// and anything else makes SubmitMailboxCommand throw internally.
			/// </summary>
			public uint CompletionCode;
			/// <summary>
			/// The low 32 bits of the mailbox register read back after the command finishes.
			/// </summary>
			public uint Data;
		}

		/// <summary>
		/// Bus busy bit options
		/// </summary>
		private enum ReadBusyBit {
			/// <summary>
			/// Bit 63 of the mailbox register is clear, so a new command may be written.
			/// </summary>
			Ready,
			/// <summary>
			/// Bit 63 of the mailbox register is set, so the previous command has not finished.
			/// </summary>
			Busy
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="driver"></param>
		/// <param name="service"></param>
		public OcMailboxService(IDriverWrapper driver, IMsrService service) {
			this.biosDriver = driver;
			this.msrService = service;
		}

		#region Public Methods

		/// <summary>
		/// Reads a mailbox value on the current core. A failed submission is only logged, so the
		/// caller gets 0 and cannot tell it from a real zero.
		/// </summary>
		public uint ReadMailbox(byte command, byte param1, byte param2) {
			MailboxResponse mailboxResult = new MailboxResponse();

			Log.LogInformation("Reading mailbox command {0}, Param1 {1}, Param2 {2} ", command.ToString("X"),
				param1.ToString("X"), param2.ToString("X"));

			// Layout: bit 63 run/busy, bits 32 to 39 command, 40 to 47 param1, 48 to 55 param2,
			// low 32 bits data (zero for a read). Example: command 0x10, param1 0x01, param2 0
			// gives 0x8000011000000000.
			ulong mailboxCommand = ReservedUlong | ((ulong) command << 32) | ((ulong) param1 << 40) |
			                       ((ulong) param2 << 48);

			try {
				// ulong.MaxValue as affinity is ignored here because the single core path does not
				// use it.
				mailboxResult = SubmitMailboxCommand(mailboxCommand, false, ulong.MaxValue);
			}
			catch (Exception e) {
				Log.LogError(e + String.Format("Exception reading OC_MAILBOX Command 0x{0:X}, Param1 {1}, Param2 {2} ",
					command, param1, param2));
			}

			return mailboxResult.Data;
		}

		/// <summary>
		/// Reads the given command from the mailbox
		/// </summary>
		/// <param name="command"></param>
		/// <param name="param1"></param>
		/// <param name="param2"></param>
		/// <returns></returns>
		public uint ReadMultiCoreMailbox(byte command, byte param1, byte param2, ulong affinity) {
			// Same as ReadMailbox but runs the command on the cores selected by affinity. Unlike
			// ReadMailbox, a failure here is rethrown as DriverAccessException.
			MailboxResponse mailboxResult = new MailboxResponse();

			Log.LogInformation("Reading MultiCore mailbox command {0}, Param1 {1}, Param2 {2} ", command.ToString("X"),
				param1.ToString("X"), param2.ToString("X"));

			ulong mailboxCommand = ReservedUlong | ((ulong) command << 32) |
			                       ((ulong) param1 << 40) | ((ulong) param2 << 48);

			try {
				mailboxResult = SubmitMailboxCommand(mailboxCommand, true, affinity);
				// The submission reports a failed cycle only through the completion code.
				if (mailboxResult.CompletionCode != 0) {
					throw new DriverAccessException("OC_MAILBOX read did not complete successfully");
				}
				Log.LogInformation("Reading MultiCore mailbox command {0}", mailboxResult.Data.ToString("X"));
			}
			catch (Exception e) {
				Log.LogCritical(e, String.Format("Exception reading OC_MAILBOX Command {0}, Param1 {1}, Param2 {2} ",
					command.ToString("X"), param1.ToString("X"), param2.ToString("X")));
				throw new DriverAccessException(
					String.Format("Exception reading OC_MAILBOX from driver Command {0}, Param1 {1}, Param2 {2} ",
						command.ToString("X"), param1, param2), e);
			}

			return mailboxResult.Data;
		}

		/// <summary>
		/// This function is for writing to the Mailbox but reading the completion code as the result.  In some cases 
		/// completion codes are expected to be non-zero and therefore thrown off the flow of this class
		/// </summary>
		/// <param name="command"></param>
		/// <param name="param1"></param>
		/// <param name="param2"></param>
		/// <returns></returns>
		public uint ReadMailboxForCompletionCode(byte command, byte param1, byte param2) {
			MailboxResponse mailboxResult = new MailboxResponse();

			Log.LogInformation("Reading mailbox command {0}, Param1 {1}, Param2 {2} ", command.ToString("X"),
				param1, param2);

			ulong mailboxCommand = ReservedUlong | ((ulong) command << 32) | ((ulong) param1 << 40) |
			                       ((ulong) param2 << 48);

			try {
				mailboxResult = SubmitMailboxCommand(mailboxCommand, false, ulong.MaxValue);
			}
			catch (Exception e) {
				Log.LogError(e + String.Format("Exception reading OC_MAILBOX Command 0x{0:X}, Param1 {1}, Param2 {2} ",
					command, param1, param2));
				throw new DriverAccessException(
					String.Format("Exception reading OC_MAILBOX from driver Command 0x{0:X}, Param1 {1}, Param2 {2} ",
						command, param1, param2), e);
			}

			return mailboxResult.CompletionCode;
		}

		/// <summary>
		/// Prepares and executes a command to the mailbox registers. All required information
		/// is contained in the data and params.  Returns the 32 bit completion code as the result.
		/// </summary>
		/// <param name="data"></param>
		/// <param name="command"></param>
		/// <param name="param1"></param>
		/// <param name="param2"></param>
		/// <returns></returns>
		public uint WriteMailbox(ulong data, byte command, byte param1, byte param2) {
			MailboxResponse mailboxResult = new MailboxResponse();

			Log.LogInformation("OC_MAILBOX Write for Command {0}, Param1 {1}, Param2 {2}, Value {3} ",
				command.ToString("X"), param1, param2, data);

			// Command 0x1B has its low five data bits cleared by the mask before it is packed.
			// Example: 0x1F becomes 0x00 and 0x25 becomes 0x20.
			if (command == 0x1B) {
				ulong tmp = data;
				data = AvxControlWriteMask & tmp; 
			}

			// Data is ORed in unmasked, so a value above 32 bits would overwrite the command and
			// parameter fields. Callers must keep data within the low 32 bits.
			ulong mailboxCommand = ReservedUlong | ((ulong) command << 32) | ((ulong) param1 << 40) |
			                       ((ulong) param2 << 48) | data;

			try {
				mailboxResult = SubmitMailboxCommand(mailboxCommand, false, ulong.MaxValue);

				// Command 0x11 with param1 1 or 3 is treated as a GT write. The graphics driver is
				// notified only after the submission returns, and a notification failure makes the
				// whole write throw.
				if (command == 0x11 && mailboxResult.CompletionCode == 0) {
					if (param1 == 0x01 || param1 == 0x03)
					// GT write
					{
						Log.LogInformation("Notifying graphics driver of GT domain change via IOCTL call");
						NotifyGraphicsChangeToDriver(mailboxCommand);
					}
				}
			}
			catch (Exception e) {
				Log.LogError(e + String.Format("Exception writing to OC_MAILBOX from driver. Command 0x{0:X}, Param1 {1}, Param2 {2} ", command,
					           param1, param2));
				throw new DriverAccessException(
					String.Format(
						"Exception writing to OC_MAILBOX from driver. Command 0x{0:X}, Param1 {1}, Param2 {2} ",
						command.ToString("X"), param1, param2), e);
			}

			return mailboxResult.CompletionCode;
		}

		/// <summary>
		/// Prepares and executes a command to the mailbox registers. All required information
		/// is contained in the data and params.  Returns the 32 bit completion code as the result.
		/// </summary>
		/// <param name="data"></param>
		/// <param name="command"></param>
		/// <param name="param1"></param>
		/// <param name="param2"></param>
		/// <returns></returns>
		public uint WriteMultiCoreMailbox(ulong data, byte command, byte param1, byte param2, ulong affinty) {
			// Multi-core writes skip the 0x1B masking and the graphics notification that
			// WriteMailbox applies.
			MailboxResponse mailboxResult = new MailboxResponse();

			Log.LogImportant("OC_MAILBOX Write for Command 0x{0:X}, Param1 {1}, Param2 {2}, Value 0x{3:X} ", command,
				param1, param2, data);

			ulong mailboxCommand = ReservedUlong | ((ulong) command << 32) | ((ulong) param1 << 40) |
			                       ((ulong) param2 << 48) | data;

			try {
				// The affinity is passed through to WriteRawMultiCoreMsr, with an AND mask of all
				// ones so only the OR value shapes the write.
				mailboxResult = SubmitMailboxCommand(mailboxCommand, true, affinty);
			}
			catch (Exception e) {
				Log.LogError(e + String.Format("Exception writing to OC_MAILBOX from driver. Command 0x{0:X}, Param1 {1}, Param2 {2} ", command,
					           param1, param2));
				throw new DriverAccessException(
					String.Format(
						"Exception writing to OC_MAILBOX from driver. Command 0x{0:X}, Param1 {1}, Param2 {2} ", command,
						param1, param2), e);
			}

			return mailboxResult.CompletionCode;
		}

		/// <summary>
		/// Frees the resources of the object.
		/// </summary>
		public void Dispose() {
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Frees the resources of the object.
		/// </summary>
		/// <param name="disposing">Whether managed resources should be freed.</param>
		protected virtual void Dispose(bool disposing) {
		}

		/// <summary>
		/// Checks status and writes the OC MAilbox command to the processor MSR
		/// returns the completion code and the data of the result
		/// </summary>
		/// <param name="writeControl"></param>
		/// <returns></returns>
		private MailboxResponse SubmitMailboxCommand(ulong writeControl, bool multiCoreMailbox,
			ulong affinity) {
			MailboxResponse result;
			result = new MailboxResponse();

			result.Data = 0;
			// Default completion code of 32, returned when the cycle fails before the read-back,
			// so callers see a non-zero code rather than success.
			result.CompletionCode = 32;

			lock (this) {
				try {
					uint writeMsrResult = 0;

					Log.LogInformation("Waiting for ready bit");
					// The mailbox must report ready before a new command is written, or the write
					// would overlap a command still in progress.
					if (PollReadyBusyBit() == false) {
						Log.LogError("ReadyBusy bit polling timeout");
						throw new DriverAccessException("ReadyBusy bit polling timeout");
					}

					Log.LogInformation("Ready bit notification received. Begin MSR command write");

					if (multiCoreMailbox == false) {
						writeMsrResult = msrService.WriteRawMsr(OcMailBoxAddress, writeControl);
					}
					else {
						writeMsrResult = msrService.WriteRawMultiCoreMsr(OcMailBoxAddress, affinity, ulong.MaxValue,
							writeControl);
					}

					if (writeMsrResult != 0) {
						Log.LogError("OC_MAILBOX command write to driver failed.");
						throw new DriverAccessException("OC_MAILBOX command write failed");
					}

					Log.LogInformation("Waiting for ready bit");
					// The result is only valid once bit 63 has cleared again after the write.
					if (PollReadyBusyBit() == false) {
						Log.LogError("ReadyBusy bit polling timeout");
						throw new DriverAccessException("ReadyBusy bit polling timeout");
					}

					Log.LogInformation("Ready bit notification received. Begin MSR result read");

					ulong msrResult;
					msrResult = msrService.ReadRawMsr(OcMailBoxAddress);

					result.CompletionCode = (uint) ((msrResult >> 32) & 0xFF);
					// The cast keeps only the low 32 bits, which hold the data field.
					result.Data = (uint) msrResult;

					Log.LogInformation("Completion code = " + result.CompletionCode);
					Log.LogInformation("Data received = " + result.Data.ToString("X"));

					if (result.CompletionCode != 0) {
						throw new DriverAccessException("OC_MAILBOX write did not complete successfully");
					}
				}
				catch (Exception e) {
					Log.LogError(e + "Exception thrown during mailbox command submission");
				}
			}

			return result;
		}

		/// <summary>
		/// Polls the ready/busy bit of the OC mailbox until it reports ready or the retries run out
		/// </summary>
		/// <returns></returns>
		private bool PollReadyBusyBit() {
			ulong msrResult = 0;
			try {
				msrResult = msrService.ReadRawMsr(OcMailBoxAddress);
				msrResult = (msrResult >> 63) & 0x01;
				readyBusyBit = msrResult == 0x01 ? ReadBusyBit.Busy : ReadBusyBit.Ready;

				for (int i = 0;
					readyBusyBit == ReadBusyBit.Busy && i < ReadyBusyMaxPollCount;
					i++) {
					Thread.Sleep(ReadyBusyPollThreadSleepDuration);
					msrResult = msrService.ReadRawMsr(OcMailBoxAddress);
					msrResult = (msrResult >> 63) & 0x01;
					readyBusyBit = msrResult == 0x01 ? ReadBusyBit.Busy : ReadBusyBit.Ready;
				}

				if (readyBusyBit == ReadBusyBit.Ready) {
					// got the ready bit before timeout
					return true;
				}
			}
			catch (Exception e) {
				Log.LogError(e.ToString());
				throw new DriverAccessException(
					"Exception thrown in working thread while trying to poll the OC_MAILBOX ReadyBust bit.");
			}

			return false;
		}

		/// <summary>
		/// Notifies the Graphics Driver that a GT frequency change was successfully written to the OC_Mailbox
		/// so that Graphics can be reset, and the new frequency can be applied.
		/// </summary>
		/// <param name="command"></param>
		private void NotifyGraphicsChangeToDriver(ulong command) {
			Log.LogInformation(
				"About to make call to IOCBios Driver to execute the OC_MAILBOX Gfx change callback.");
			try {
				// The 64-bit command word is sent to the driver's OcMailBoxIoctl code as an 8-byte
				// input buffer.
				uint ioctl = DriverHelpers.CreateCode(OcMailBoxIoctl);

				byte[] buff = new byte[8];
				// Bytes are stored little-endian: buff[0] holds bits 0 to 7 and buff[7] holds bit
				// 63.
				buff[0] = (byte) (command >> 0);
				buff[1] = (byte) (command >> 8);
				buff[2] = (byte) (command >> 16);
				buff[3] = (byte) (command >> 24);
				buff[4] = (byte) (command >> 32);
				buff[5] = (byte) (command >> 40);
				buff[6] = (byte) (command >> 48);
				buff[7] = (byte) (command >> 56);

				uint inputBufferSize = (uint) buff.Length;


				byte[] outbuff = new byte[8];
				uint outputBufferSize = (uint) outbuff.Length;
				uint bytesReturned = 0;
				IntPtr overlap = IntPtr.Zero;

				string[] rights = new string[] {"SeSystemEnvironmentPrivilege"};

				Log.LogInformation("About to elevate privileges prior to Graphics write callback notification");

				// The privilege is held only for the duration of the DeviceIoControl call and is
				// released by the using block.
				using (Privilege.ElevatePrivileges(rights)) {
					long result = biosDriver.DeviceIoControl(ioctl, buff,
						inputBufferSize, ref outbuff, outputBufferSize, ref bytesReturned, overlap);

					// Any non-zero driver result is treated as failure.
					if (result != 0) {
						Log.LogError("Non success returned from driver when attempting to submit OC_MAILBOX command. result: {0}", result);
						throw new DriverAccessException("Driver query failed for submit OC_MAILBOX command.");
					}
				}
			}
			catch (Exception e) {
				Log.LogError(e + string.Format(
					"Exception occurred submitting command to OC_MAILBOX from driver."));
				throw new DriverAccessException(
					string.Format("Exception occurred submitting command to OC_MAILBOX from driver."), e);
			}
		}

		#endregion

		#region Private Methods

		#endregion

		#region Private Events

		#endregion
	}

#endregion
}
