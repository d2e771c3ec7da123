namespace BravaRex.XtuApplication
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Tuning happens in stages: ProposeChange stages values, ActivateChanges applies and persists
    /// them, and DiscardChanges drops the staged values and goes back to the platform settings.
    /// </summary>
    public interface ITuning
    {
        /// <summary>
        /// Raised when tuning controls are reset. Earlier proposals and AvailableControls should be
        /// treated as stale.
        /// </summary>
        event Action XtuTuningControlReset;

        /// <summary>
        /// The collection of tuning controls that are available on the system
        /// </summary>
        IEnumerable<ProposableTuningControl> AvailableControls { get; }

        /// <summary>
        /// A list of control ID that will not be restored when the system is suspended.
        /// </summary>
        List<uint> RestoreExcludeControlList { get; }

        /// <summary>
        /// A list of control Ids that will be restored when the system is suspended.
        /// </summary>
        List<uint> RestoreControlList { get; }

        /// <summary>
        /// A boolean flag indicating whether XTU will attempt to restore specific, customer defined
        /// parameter sets when suspending.
        /// </summary>
        bool DoRestoreAtSuspend { get; }

        /// <summary>
        /// This method triggers XTU to actually save the current proposal
        /// and send it to the underlying driver.
        /// The proposal is persisted on save.
        /// </summary>
        /// <param name="forceReboot">Previously proposed changes requiring reboot</param>
        /// <param name="tuningDelay">A delay in seconds before restarting the system.</param>
        /// <returns>A value indicating if a reboot would be necessary to activate changes</returns>
        bool ActivateChanges(bool forceReboot, int tuningDelay);

        /// <summary>
        /// The method checks wether a control for the provided control ID exists and returns its value.
        /// </summary>
        /// <param name="controlID">ID of the requested control</param>
        /// <returns>Value of the requested tuning control</returns>
        decimal GetTuningControlByID(uint controlID);

        /// <summary>
        /// This method checks the system for the processor family and returns the Id of it as integer.
        /// </summary>
        /// <returns>Processor family code.</returns>
        int GetProcessorFamily();

        /// <summary>
        /// This method rejects non saved changes and reverts back to the existing platform settings
        /// </summary>
        void DiscardChanges(out IList<TuningProposalResult> changeList);

        /// <summary>
        /// Proposes a list of changes. The change list must contain an Actual and a Proposed
        /// </summary>
        /// <param name="proposal">List of changes</param>
        /// <param name="proposalDelta">Returned list of changing values</param>
        /// <param name="requiresReboot">Indicates if reboot is required</param>
        /// <returns>True if proposal is successful</returns>
        bool ProposeChange(IList<TuningProposal> proposal, out IList<TuningProposalResult> proposalDelta, out bool requiresReboot);

        /// <summary>
        /// Restarts the system. This may be needed when ActivateChanges or ProposeChange reports
        /// that a reboot is required.
        /// </summary>
        void Reboot();

        /// <summary>
        /// This method retrieves the XMP profiles from the platform
        /// </summary>
        /// <returns>Collection of xmp profiles</returns>
        List<List<TuningProposal>> GetXmpProfiles();

        /// <summary>
        ///  Sets the new restore options that will be set at system suspend and resume.
        /// </summary>
        /// <param name="restoreAtSuspend">Customer defined parameters will be restored</param>
        /// <param name="restoreExcludeControlList">IDs will not be restored.</param>
        void SetSuspendRestoreOptions(bool restoreAtSuspend, List<uint> restoreExcludeControlList);

        /// <summary>
        ///  Sets the new restore options that will be set at system suspend and resume.
        /// </summary>
        /// <param name="restoreAtSuspend">Customer defined parameters will be restored</param>
        /// <param name="restoreExcludeControlList">IDs will not be restored.</param>
        /// <param name="restoreControlList">IDs will be restored.</param>
        void SetSuspendRestoreOptions(bool restoreAtSuspend, List<uint> restoreExcludeControlList, List<uint> restoreControlList);
    }
}
