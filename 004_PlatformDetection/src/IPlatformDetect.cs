/*
 * Declares the read-only contract for platform detection results: flags for a supported chipset,
 * an integrated graphics device and a GT4 device, the detected platform, processor and form
 * factor, and four descriptive strings, together with the enums those results use.
 */
namespace PlatformDetection
{
    public interface IPlatformDetect
    {
        bool IsXtuSupported
        {
            get;
        }

        bool IsiGfxPresent
        {
            get;
        }

        bool IsGt4Enable
        {
            get;
        }

        PlatformType TypeOfPlatform
        {
            get;
        }

        PlatformName Platform
        {
            get;
        }
        
        ProcessorName Processor
        {
            get;
        }

        string MemoryInfoString
        {
            get;
        }
        
        string PlatformInfoString
        {
            get;
        }
        
        string MotherboardInfoString
        {
            get;
        }
        
        string CpuInfoString
        {
            get;
        }
    }

    public enum PlatformName
    {
        SkylakeE = 0,
        Kabylake = 1,
        Skylake = 2,
        BroadwellE = 3,
        Broadwell = 4,
        HaswellE = 5,
        Haswell = 6,
        IvyBridge = 7,
        IvyBridgeE = 8,
        SandyBridgeE = 9,
        SandyBridge = 10,
        Nehalem = 11,
        /// <summary>
        /// Other has no explicit value, so it takes 12, the value after Nehalem = 11, and Unknown
        /// after CannonLake = 14 becomes 15; inserting or moving members here changes these
        /// implicit values.
        /// </summary>
        Other,
        CoffeeLake = 13,
        CannonLake = 14,
        Unknown
    }

    public enum PlatformType
    {
        Desktop = 0,
        Mobile = 1,
        Unknown
    }

    public enum ProcessorName
    {
        SkylakeE = 0,
        Kabylake = 1,
        Skylake = 2,
        BroadwellE = 3,
        Broadwell = 4,
        HaswellE = 5,
        Haswell = 6,
        IvyBridge = 7,
        IvyBridgeE = 8,
        SandyBridgeE = 9,
        SandyBridge = 10,
        Bloomfield = 11,
        LynnfieldClarkfield = 12,
        Gulftown = 13,
        Clarkdale = 14,
        /// <summary>
        /// Here Other becomes 15, after Clarkdale = 14, and Unknown becomes 18, after CannonLake =
        /// 17, so the same member name has different numeric values in PlatformName and
        /// ProcessorName.
        /// </summary>
        Other,
        CoffeeLake = 16,
        CannonLake = 17,
        Unknown
    }
}
