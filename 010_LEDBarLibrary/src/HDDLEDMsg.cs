/*
 * Holds the HDD LED message identifier and its on/off command values.
 */
namespace LEDBarLibrary
{
    public class HDDLEDMsg
    {
        public const int CmdMessageID = 0x4AC;
        public enum CmdType
        {
            On = 1,
            Off = 0
        }
    }
}
