namespace BravaRex.XtuApplication
{
    using BravaRex.Common;

    /// <summary>
    /// A tuning control that also carries the value proposed for the next save and whether it takes
    /// part in that save.
    /// </summary>
    [System.Serializable]
    public class ProposableTuningControl : TuningControlData
    {
        public ProposableTuningControl() : base()
        {
        }

        /// <summary>
        /// Value proposed for the control when a Save operation happens
        /// </summary>
        public decimal Proposed { get; set; }

        /// <summary>
        /// Indicates if the control shoud be active on saving and actived
        /// </summary>
        public bool Enabled { get; set; }
    }
}
