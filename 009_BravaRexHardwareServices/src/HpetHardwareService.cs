namespace BravaRex.HardwareServices
{
    #region Using Dirrectives

    using System;
    using System.Management;
    using BravaRex.Common;
    using BravaRex.Common.Privileges;

    #endregion

    /// <summary>
    /// Reads and writes HPET registers at physical addresses through the BIOS driver.
    /// </summary>
    public class HpetHardwareService : IHpetService
    {
        #region Static Fields 
        /// <summary>
        /// A value of 0 means not yet found. Once found, it is shared by all instances until the
        /// process ends.
        /// </summary>
        private static uint hpetBaseAddress; // static variable caches the Hpet base address, assumes HPET base addresses do not change address during a power session
        #endregion

        #region Fields 
        private IDriverWrapper biosDriver;
        #endregion

        #region Constructors and Destructors

        public HpetHardwareService(IDriverWrapper driver)
        {
            Contract.Assert(driver != null, "biosdriver must not be null.");
            this.biosDriver = driver;
        }
        #endregion

        #region Methods
        public byte[] ReadHpetOffset(HpetOffset offset, uint dataWidthInBytes)
        {
            try
            {
                using (Privilege.ElevatePrivileges(new[] { "SeSystemEnvironmentPrivilege" }))
                {
                    // The local is named metho, as used in WriteHpetOffset.
                    var metho = DriverHelpers.CreateCode((uint)BiosDriverServices.HpetRead);

                    var structure = new HpetOffsetRead();
                    switch (offset)
                    {
                        case HpetOffset.HPET_ID: // set offset to Ox0 from the base address for identification register
                            structure.BaseWithOffset = this.GetHpetBaseAddress();
                            break;

                        case HpetOffset.HPET_GENERAL_CONFIGURATION: // set offset to 0x10 from the base address for general configuration registers 
                            structure.BaseWithOffset = this.GetHpetBaseAddress() + 0x10;
                            break;

                        case HpetOffset.HPET_MAIN_CTR: // set offset to 0xf0 from the base address for hpet main counter register
                            structure.BaseWithOffset = this.GetHpetBaseAddress() + 0xf0;
                            break;

                        // An unknown offset is logged and falls back to the base address instead
                        // of throwing.
                        default:
                            Log.LogError("Read of unknown HPET offset requested!\n");
                            structure.BaseWithOffset = this.GetHpetBaseAddress();
                            break;
                    }

                    // Keeps the byte-to-bit multiply within uint range.
                    Contract.Assert(dataWidthInBytes < 0x1FFFFFFF, "DataWidthInBytes should not cause an integer overflow when converted to bit size");
                    // The width is given in bytes but sent in bits. For example, 8 bytes become 64
                    // bits.
                    structure.ReadLength = dataWidthInBytes * (sizeof(byte) * 8);
                    //
                    // Serialize data structure to memory and get the corresponding buffer size
                    //
                    var inBuffer = StructSerializer.RawSerialize(structure);

                    //initialize the bytes returned to zero
                    uint dwReturned = 0;

                    //set out buffer size
                    var outBuffer = new byte[structure.ReadLength];

                    // The output buffer is sized from the bit count, so it is 8 times larger than
                    // the data width in bytes.
                    var retVal = this.biosDriver.DeviceIoControl(metho, inBuffer, (uint)inBuffer.Length, ref outBuffer, (uint)outBuffer.Length, ref dwReturned, IntPtr.Zero);

                    if (retVal != 0)
                    {
                        Log.LogError("Read HPET offset query to driver failed for offset: " + offset + ". Error code: " + retVal);
                        throw new DriverAccessException("HPET offset read query failed.");
                    }

                    return outBuffer;
                }
            }
            catch (Exception ex)
            {
                Log.LogError(ex +
                             "Exception occurred reading from HPET offset: " + offset + " and datawidth: " +
                             dataWidthInBytes);
                throw new DriverAccessException("Read from HPET offset failure", ex);
            }
        }

        /// <summary>
        /// lock(this) serializes writes per instance; any outside code locking the same object
        /// shares this lock.
        /// </summary>
        public uint WriteHpetOffset(HpetOffset offset, ulong value, uint dataWidthInBytes)
        {
            lock (this)
            {
                Log.LogInformation("HPET-WRITE - {0} - Value: {1:X4} - Width: {2}", offset, value, dataWidthInBytes);

                try
                {
                    var privs = new string[] { "SeSystemEnvironmentPrivilege" };
                    Log.LogInformation("About to elevate privileges prior to HPET Write");
                    using (Privilege.ElevatePrivileges(privs))
                    {
                        var metho = DriverHelpers.CreateCode((uint)BiosDriverServices.HpetWrite);

                        var structure = new HpetOffsetWrite();
                        // WriteLength is sent as the byte count, with no bit conversion as on the
                        // read path.
                        structure.WriteLength = dataWidthInBytes;
                        structure.WriteData = value;

                        switch (offset)
                        {
                            case HpetOffset.HPET_ID: // set offset to Ox0 from the base address for identification register
                                structure.BaseWithOffset = this.GetHpetBaseAddress();
                                break;

                            case HpetOffset.HPET_GENERAL_CONFIGURATION:  // set offset to 0x10 from the base address for general configuration registers 
                                structure.BaseWithOffset = this.GetHpetBaseAddress() + 0x10;
                                break;

                            case HpetOffset.HPET_MAIN_CTR:  // set offset to 0xf0 from the base address for hpet main counter register
                                structure.BaseWithOffset = this.GetHpetBaseAddress() + 0xf0;
                                break;

                            default:
                                // This message says "Read" even though it comes from the write
                                // path.
                                Log.LogError("Read of unknown HPET offset requested!\n");
                                structure.BaseWithOffset = this.GetHpetBaseAddress();
                                break;
                        }
                        //
                        // Serialize data structure to memory and get the corresponding buffer size
                        //
                        var inBuffer = StructSerializer.RawSerialize(structure);

                        //initialize the bytes returned to zero
                        uint bytesWrittenFromDriver = 0;

                        // initialize out buffer to zero before send to driver. In BIOS driver when handling write command, 
                        // the driver has no need of buffers from user mode client, instead it will write the result (the previous value of the target
                        // register) to the pBuffer from DeviceIoControl buffer below. Hence either Kernel mode specific APIs need to be used to validate
                        // the pBuffer, or we can create and pass a dummy 4-byte buffer (memory type does not need to be specified) from user mode. By
                        // specifying 4-byte we can meet the minimum requirements (DATA_WIDTH_4_BYTES) for any target register and then IOCTL does not error.
                        var outBuffer = BitConverter.GetBytes((uint)0);
                        var retVal = this.biosDriver.DeviceIoControl(metho, inBuffer, (uint)inBuffer.Length, ref outBuffer, (uint)outBuffer.Length, ref bytesWrittenFromDriver, IntPtr.Zero);

                        if (retVal != 0)
                        {
                            // Log right away since this is a kind of severe failure which may impact other code's performance if swallowed.
                            Log.LogError("HPET Offset Write Failed: Offset = {0}, Value = {1:X8}, DataWidth = {2}, Result = {3}", offset, value, dataWidthInBytes, retVal);
                            throw new DriverAccessException("HPET offset write query failed.");
                        }

                        // Returns the value the driver wrote back into the 4-byte buffer.
                        return StructSerializer.RawDeserialize<uint>(outBuffer, 0);
                    }
                }
                catch (Exception ex)
                {
                    Log.LogError(ex +
                                 "Exception occurred writing to HPET offset: " + offset + " with value: " + value + " and datawidth: " +
                                 dataWidthInBytes);
                    throw new DriverAccessException("Write to HPET offset failure", ex);
                }
            }
        }

        /// <summary>
        /// Looks up the HPET memory resource through WMI the first time and caches it.
        /// </summary>
        private uint GetHpetBaseAddress()
        {
            try
            {
                // If the lookup fails, an exception is thrown and the WMI query runs again on the
                // next call.
                if (hpetBaseAddress == 0)       // if hpetBaseAddress not cached then query driver
                {
                    using (ManagementClass mc = new ManagementClass(@"\\.\ROOT\cimv2:Win32_PNPAllocatedResource"))
                    {
                        var colMatchingInstances = mc.GetInstances();

                        foreach (ManagementObject mo in colMatchingInstances)
                        {
                            // look for the hpet device in the pnp list.
                            if (mo["Dependent"].ToString().Contains(@"ACPI\\PNP0103\"))
                            {
                                // Takes the text after the first dot and blanks out quotes,
                                // leaving text such as StartingAddress= followed by digits with a
                                // trailing space.
                                var hpetBaseAddressString = mo["Antecedent"].ToString().Split('.')[1].Replace('"', ' ');

                                // extract the base address.
                                if (hpetBaseAddressString.StartsWith("StartingAddress="))
                                {
                                    // A failed TryParse sets hpetBaseAddress to 0, so the cache
                                    // stays empty.
                                    if (UInt32.TryParse(hpetBaseAddressString.Split('=')[1], out hpetBaseAddress))
                                    {
                                        break;
                                    }

                                    Log.LogError("Cannot retrive HPET base address {0}", hpetBaseAddress);
                                }
                            }
                        }
                    }

                    if (hpetBaseAddress == 0)
                    {
                        throw new InvalidOperationException("HPET base address not found.");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogError(ex + "Exception occurred while reading to HPET base address");
                // A WMI failure surfaces as FieldAccessException. Callers then wrap it in
                // DriverAccessException.
                throw new FieldAccessException("Get HPET base address failure", ex);
            }

            return hpetBaseAddress;
        }
        #endregion
    }
}
