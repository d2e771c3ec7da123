/*
 * uint message IDs 0x8020 to 0x8023, inside the Windows WM_APP range starting at 0x8000.
 */
namespace OCFanKnobLibrary
{
    public enum OCFanKnobMessage : uint
    {
        Common = 0x8020,
        CpuKnob = 0x8021,
        FanKnob = 0x8022,
        GpuKnob = 0x8023,
    }
}
