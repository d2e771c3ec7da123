namespace PlatformDetection
{
    /// <summary>
    /// One row of the codename table: the device IDs of a platform and what they identify.
    /// </summary>
    public class CodenameEntry<TDeviceIds, TPlatform, TProcessor, TType, TSupported>
    {
        public CodenameEntry(TDeviceIds deviceIds, TPlatform platform, TProcessor processor, TType typeOfPlatform, TSupported xtuSupported)
        {
            DeviceIds = deviceIds;
            Platform = platform;
            Processor = processor;
            TypeOfPlatform = typeOfPlatform;
            XtuSupported = xtuSupported;
        }

        public TDeviceIds DeviceIds { get; }

        public TPlatform Platform { get; }

        public TProcessor Processor { get; }

        public TType TypeOfPlatform { get; }

        public TSupported XtuSupported { get; }
    }
}
