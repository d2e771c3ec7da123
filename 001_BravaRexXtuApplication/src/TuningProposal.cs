namespace BravaRex.XtuApplication
{
    /// <summary>
    /// Represent a Proposal change order
    /// </summary>
    [System.Serializable]
    public struct TuningProposal
    {
        /// <summary>
        /// Must match an ID from ITuning.AvailableControls.
        /// </summary>
        public uint ControlId;
        /// <summary>
        /// The target value, in the units of the control named by ControlId.
        /// </summary>
        public decimal ProposedValue;
    }

    /// <summary>
    /// Represent a Proposal change result
    /// </summary>
    [System.Serializable]
    public struct TuningProposalResult
    {
        /// <summary>
        /// Identifies the control that this result describes.
        /// </summary>
        public uint ControlId;
        public decimal ProposedValue;

        /// <summary>
        /// Whether the control takes part when the changes are activated.
        /// </summary>
        public bool Enabled;
        /// <summary>
        /// True when this change only takes effect after a restart, as with the requiresReboot flag
        /// from ProposeChange.
        /// </summary>
        public bool RebootRequired;
    }
}
