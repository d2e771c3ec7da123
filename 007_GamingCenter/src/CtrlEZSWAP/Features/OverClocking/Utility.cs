namespace GamingCenter.CtrlEZSWAP.Features.OverClocking
{
    /// <summary>Software overclocking of a profile, through the System Tuner page.</summary>
    public static class Utility
    {
        /// <summary>On sets the tuner's Overclocking mode, off its Gaming mode.</summary>
        public static void SetSWOCOnOff(bool on)
        {
            CtrlContext.OCFanKnobControl_SetKnobMode(on ? "Overclocking" : "Gaming");
        }
    }
}
