namespace BravaRex.HardwareServices
{
    using System;
    using System.Runtime.InteropServices;


    /// <summary>
    /// Contains structure for read request to HPET offset
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes", Justification = "Struct is not compared")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Portability", "CA1900:ValueTypeFieldsShouldBePortable", MessageId = "MsrByteRead", Justification = "Internal call only")]
    public struct HpetOffsetRead
    {
        /// <summary>
        /// Gets/Sets BaseWithOffset
        /// </summary>
        [FieldOffset(0)]
        public uint BaseWithOffset;

        /// <summary>
        /// Gets/Sets ReadLength
        /// </summary>
        [FieldOffset(4)]
        public UInt32 ReadLength;
    }
}
