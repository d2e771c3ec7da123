namespace BravaRex.HardwareServices {
	using System;
	using System.Diagnostics.CodeAnalysis;

#region Public Delegates
#endregion

#region Public Enumerations
#endregion

#region Public Interfaces
#endregion

#region Public Classes

	/// <summary>
	/// This class implements a Watchdog service client that does nothing, used for debug mode.
	/// </summary>
	[SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly",
		Justification = "Null implementation")]
	public class NullWatchdogService : IWatchdogService {
		#region Constructor/Destructor

		/// <summary>
		/// Initializes a new instance of the NullWatchdogService class.
		/// </summary>
		public NullWatchdogService() {
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Is watchdog enabled?
		/// </summary>
		public bool IsEnabled {
			// Reports disabled so callers skip watchdog handling.
			get { return false; }
		}

		/// <summary>
		/// Is watchdog running?
		/// </summary>
		public bool IsRunning {
			// Never running, so there is nothing to stop or ping.
			get { return false; }
		}

		/// <summary>
		/// Is watchdog supporting Post BIOS setting changes?
		/// </summary>
		public bool IsPostSupportEnabled {
			get { return false; }
		}

		/// <summary>
		/// Has watchdog failed (stopped counting or running actively)}for a full timeout?
		/// </summary>
		public bool Failed {
			// Never reports failure, so no recovery path is triggered.
			get { return false; }
		}

		/// <summary>
		/// Current countdown time of watchdog
		/// </summary>
		public TimeSpan CurrentCountdownTime {
			// All time values are zero; callers must not divide by them or use them as timeouts.
			get { return new TimeSpan(0L); }
		}

		/// <summary>
		/// Maximum supported timeout period by watchdog driver
		/// </summary>
		public TimeSpan MaximumTimeoutPeriod {
			get { return new TimeSpan(0L); }
		}

		/// <summary>
		/// Minimum supported timeout period by watchdog driver
		/// </summary>
		public TimeSpan MinimumTimeoutPeriod {
			get { return new TimeSpan(0L); }
		}

		/// <summary>
		/// Granularity of timeout length in this watchdog driver.
		/// </summary>
		public TimeSpan TimeoutResolution {
			get { return new TimeSpan(0L); }
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Clears the watchdog WMI bit for a failed test so it can restart.
		/// </summary>
		public void Clear() {
		}

		/// <summary>
		/// Empty implementation
		/// </summary>
		public void Lock() {
		}

		/// <summary>
		/// Pings watchdog client to reset it
		/// </summary>
		public void Ping() {
		}

		/// <summary>
		/// Starts a watchdog instance with given time
		/// </summary>
		/// <param name="timeout">Length of timer in seconds for watchdog</param>
		public void Start(TimeSpan timeout) {
		}

		/// <summary>
		/// Starts a watchdog instance at boot with given time
		/// </summary>
		/// <param name="timeout"></param>
		public void StartAtBoot(TimeSpan timeout) {
		}

		/// <summary>
		/// Stops watchdog client
		/// </summary>
		public void Stop() {
		}

		/// <summary>
		/// Unlock the WMI object so the watchdog can be changed after it is locked.
		/// </summary>
		public void Unlock() {
		}

		#endregion

		#region Destructor

		/// <summary>
		/// Frees the resources of the object; nothing to free.
		/// </summary>
		[SuppressMessage("Microsoft.Usage", "CA1816:CallGCSuppressFinalizeCorrectly",
			Justification = "Empty implementation")]
		[SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly",
			Justification = "Empty implementation")]
		public void Dispose() {
		}

		#endregion
	}

#endregion
}
