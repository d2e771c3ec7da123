namespace BravaRex.XtuApplication
{
    using System;
    using System.Collections.Generic;
    using BravaRex.Common;

    /// <summary>
    /// Live sensor readings. Read CurrentValues while IsRunning is true, after Start and before
    /// Stop.
    /// </summary>
    public interface IMonitoring
    {
        /// <summary>
        /// Raised when the monitor resets. Cached control lists and values should be read again
        /// after it fires.
        /// </summary>
        event Action XtuMonitorReset;

        /// <summary>
        /// Collection of available controls
        /// </summary>
        IEnumerable<HardwareMonitorData> AvailableControls { get; }

        /// <summary>
        /// Values read for each control. The key is the control ID as
        /// enumerated in the list above. Not all controls are returned on
        /// all SKUs. Modules responsible for manipulating control IDs
        /// (ControlId, ControlSubId) are also responsible for assigning these
        /// standard names. These control names and descriptions will not be
        /// localized or adjusted for different SKUs. GuiController will take
        /// care of providing access to these IDs and description in service
        /// strings.
        /// </summary>
        Dictionary<uint, decimal> CurrentValues { get; }

        /// <summary>
        /// Monitoring activity status
        /// </summary>
        bool IsRunning { get; }

        /// <summary>
        /// Start monitoring activity
        /// </summary>
        void Start();

        /// <summary>
        /// Stop monitoring activity
        /// </summary>
        void Stop();
    }
}
