// Stand-in for the BIOS's ACPI tuning interface (IAcpiHardwareService): a table of controls by
// implementation type, each holding a value.
namespace TuningDriver
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using BravaRex.HardwareServices;

    public class AcpiHardwareStandIn : IAcpiHardwareService
    {
        public const uint UnknownControl = 1;

        public readonly Dictionary<uint, uint> Controls = new Dictionary<uint, uint> { [0x10] = 100, [0x11] = 0, [0x20] = 1 };

        public void GetAvailableControls(out uint errorCode, out byte[] outBuffer)
        {
            errorCode = 0;
            outBuffer = Controls.Keys.SelectMany(BitConverter.GetBytes).ToArray();
        }

        public void GetSupportedDiscreteValues(uint implementationType, out uint errorCode, out byte[] outBuffer)
        {
            errorCode = Controls.ContainsKey(implementationType) ? 0 : UnknownControl;
            outBuffer = new byte[0];
        }

        public void GetXmpData(uint profileId, out uint errorCode, out byte[] outBuffer)
        {
            errorCode = UnknownControl; // no XMP memory here
            outBuffer = null;
        }

        public uint GetSmiCommandValue() => 0xF2;

        public void GetSmiPhysicalAddress(out uint errorCode, out uint physicalAddress)
        {
            errorCode = 0;
            physicalAddress = 0xB2;
        }

        public byte[] Read(uint implementationType, out uint errorCode)
        {
            errorCode = Controls.TryGetValue(implementationType, out uint value) ? 0 : UnknownControl;
            return errorCode == 0 ? BitConverter.GetBytes(value) : null;
        }

        public uint Write(uint implementationType, uint value, out uint errorCode)
        {
            errorCode = Controls.ContainsKey(implementationType) ? 0 : UnknownControl;
            if (errorCode == 0)
                Controls[implementationType] = value;
            return errorCode;
        }

        public uint GetInterfaceVersion() => 1;
    }
}
