/*
 * Exposes hardware fingerprint and processor brand strings, a string-keyed service information
 * map, and a watchdog status check.
 */
namespace BravaRex.XtuApplication
{
    using System.Collections.Generic;

    public interface IServiceInformation
    {
        string SystemHardwareFingerprint { get; }

        string ProcessorBrandString { get; }

        Dictionary<string, string> GetServiceInformation();

        bool IsWatchdogRunning();
    }
}
