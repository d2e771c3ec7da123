/*
 * Identifies the processor family and platform by querying WMI for plug-and-play devices and
 * looking up the DEV number of each PCI entry with vendor field VEN_8086 in fixed device-id
 * tables. The constructor does all the work in a set order: it fills a static, process-wide device
 * collection, scans it for candidate ids while noting GT4 ids, keeps the first id found in any
 * table, then scans the same collection again for an integrated graphics class code. The
 * properties only return what these steps stored; failures are logged and leave the Unknown or
 * false defaults.
 */
using BravaRex.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace PlatformDetection
{
    public class PlatformDetect : IPlatformDetect
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public PlatformDetect()
        {
            //obtain list of plugged devices
            Log.LogImportant("Initializing WMI Based Platform Detection");

            // Each entry ties one device-id table to a platform, a processor and a form factor;
            // the final argument, read back as XtuSupported, is true in every entry, so any
            // matched id reports support.
            var codenames = new[] { new CodenameEntry<ushort[], PlatformName, ProcessorName, PlatformType, bool>(
                bloomfieldDevices,
                PlatformName.Nehalem,
                ProcessorName.Bloomfield,
                PlatformType.Unknown,
                true
                ) }.ToList();

            codenames.Add(new CodenameEntry<ushort[], PlatformName, ProcessorName, PlatformType, bool>(
                lynnClarksfieldDevices,
                PlatformName.Nehalem,
                ProcessorName.LynnfieldClarkfield,
                PlatformType.Unknown,
                true
                ));

            codenames.Add(new CodenameEntry<ushort[], PlatformName, ProcessorName, PlatformType, bool>(
                clarkdaleDevices,
                PlatformName.Nehalem,
                ProcessorName.Clarkdale,
                PlatformType.Unknown,
                true
                ));

            // The Sandy Bridge and Sandy Bridge-E entries are the only ones that give a known form
            // factor; every other entry leaves TypeOfPlatform as Unknown even on a match.
            codenames.Add(new CodenameEntry<ushort[], PlatformName, ProcessorName, PlatformType, bool>(
                sandybridgeDesktopDevices,
                PlatformName.SandyBridge,
                ProcessorName.SandyBridge,
                PlatformType.Desktop,
                true
                ));

            codenames.Add(new CodenameEntry<ushort[], PlatformName, ProcessorName, PlatformType, bool>(
                sandybridgeMobileDevices,
                PlatformName.SandyBridge,
                ProcessorName.SandyBridge,
                PlatformType.Mobile,
                true
                ));

            codenames.Add(new CodenameEntry<ushort[], PlatformName, ProcessorName, PlatformType, bool>(
                sandybridgeEDesktopDevices,
                PlatformName.SandyBridgeE,
                ProcessorName.SandyBridgeE,
                PlatformType.Desktop,
                true
                ));

            codenames.Add(new CodenameEntry<ushort[], PlatformName, ProcessorName, PlatformType, bool>(
                ivybridgeDevices,
                PlatformName.IvyBridge,
                ProcessorName.IvyBridge,
                PlatformType.Unknown,
                true
                ));

            codenames.Add(new CodenameEntry<ushort[], PlatformName, ProcessorName, PlatformType, bool>(
                haswellDevices,
                PlatformName.Haswell,
                ProcessorName.Haswell,
                PlatformType.Unknown,
                true
                ));

            codenames.Add(new CodenameEntry<ushort[], PlatformName, ProcessorName, PlatformType, bool>(
                haswellUltDevices,
                PlatformName.Haswell,
                ProcessorName.Haswell,
                PlatformType.Unknown,
                true
                ));

            codenames.Add(new CodenameEntry<ushort[], PlatformName, ProcessorName, PlatformType, bool>(
                crystalWellDevices,
                PlatformName.Haswell,
                ProcessorName.Haswell,
                PlatformType.Unknown,
                true
                ));

            codenames.Add(new CodenameEntry<ushort[], PlatformName, ProcessorName, PlatformType, bool>(
                haswellEDevices,
                PlatformName.HaswellE,
                ProcessorName.HaswellE,
                PlatformType.Unknown,
                true
                ));

            codenames.Add(new CodenameEntry<ushort[], PlatformName, ProcessorName, PlatformType, bool>(
                ivytownDevices,
                PlatformName.IvyBridgeE,
                ProcessorName.IvyBridgeE,
                PlatformType.Unknown,
                true
                ));

            codenames.Add(new CodenameEntry<ushort[], PlatformName, ProcessorName, PlatformType, bool>(
                broadwellDevices,
                PlatformName.Broadwell,
                ProcessorName.Broadwell,
                PlatformType.Unknown,
                true));

            codenames.Add(new CodenameEntry<ushort[], PlatformName, ProcessorName, PlatformType, bool>(
                broadwellEDevices,
                PlatformName.BroadwellE,
                ProcessorName.BroadwellE,
                PlatformType.Unknown,
                true));

            codenames.Add(new CodenameEntry<ushort[], PlatformName, ProcessorName, PlatformType, bool>(
                skylakeDevices,
                PlatformName.Skylake,
                ProcessorName.Skylake,
                PlatformType.Unknown,
                true));

            codenames.Add(new CodenameEntry<ushort[], PlatformName, ProcessorName, PlatformType, bool>(
                kabylakeDevices,
                PlatformName.Kabylake,
                ProcessorName.Kabylake,
                PlatformType.Unknown,
                true));

            codenames.Add(new CodenameEntry<ushort[], PlatformName, ProcessorName, PlatformType, bool>(
                skylakeEDevices,
                PlatformName.SkylakeE,
                ProcessorName.SkylakeE,
                PlatformType.Unknown,
                true));

            codenames.Add(new CodenameEntry<ushort[], PlatformName, ProcessorName, PlatformType, bool> (
                coffeelakeDevices,
                PlatformName.CoffeeLake,
                ProcessorName.CoffeeLake,
                PlatformType.Unknown,
                true));


            // Must run before GetPlatformId and GetGraphicsInfo, because both of them enumerate
            // the static collection this call fills.
            GetObjectCollection();

            // These defaults stand when no candidate id matches; xtuSupported is not set here and
            // keeps its field default of false unless a match sets it.
            this.platformName = PlatformName.Unknown;
            this.platformType = PlatformType.Unknown;
            this.procName = ProcessorName.Unknown;

            foreach (var id in this.GetPlatformId())
            {
                // SingleOrDefault throws if two entries list the same id, and nothing in the
                // constructor catches that, so each id must appear in only one table; the current
                // tables have no repeats. Example: 0x0C04 appears only in haswellDevices, giving
                // Haswell, Haswell and Unknown.
                var match = codenames.SingleOrDefault(p => p.DeviceIds.Contains(id));
                // The first candidate found in a table wins and the loop breaks, so if the system
                // has ids from more than one table, the order in which WMI lists devices decides
                // the result.
                if(match != null)
                {
                    this.platformName = match.Platform;
                    this.procName = match.Processor;
                    this.platformType = match.TypeOfPlatform;
                    this.xtuSupported = match.XtuSupported;
                    Log.LogImportant("Successfully matched device ID to list of supported platforms: {0}", this.procName.ToString());
                    break;
                }
                else
                {
                    // A miss can only come before any match, since a match breaks out of the loop,
                    // so the final state is either the first match or all Unknown with XTU
                    // unsupported.
                    this.platformName = PlatformName.Unknown;
                    this.platformType = PlatformType.Unknown;
                    this.procName = ProcessorName.Unknown;
                    this.xtuSupported = false;
                }

            }

            // Runs regardless of the match result, so integrated graphics can be reported on an
            // unrecognized platform.
            this.GetGraphicsInfo();
        }

        #region Constants

        /// <summary>
        /// Device-id tables, one per codename entry, compared by exact value against the numeric
        /// DEV field read from WMI; an id missing from every table leaves the platform Unknown.
        /// </summary>
        readonly private static ushort[] bloomfieldDevices = new ushort[] { 
            0x3400, 0x3401, 0x3402, 0x3403, 0x3404, 0x3405, 0x3406, 0x3407, 
            0x3408, 0x3409, 0x340A, 0x340B, 0x340C, 0x340D, 0x340E, 0x340F 
        };

        readonly private static ushort[] lynnClarksfieldDevices = new ushort[] { 
            0xd130, 0xd131, 0xd132, 0xd133, 0xd134, 0xd135, 0xd136, 0xd137, 
            0xd138, 0xd139, 0xd13a, 0xd13b, 0xd13c, 0xd13d, 0xd13e, 0xd13f 
        };

        readonly private static ushort[] clarkdaleDevices = new ushort[] { 
            0x40, 0x41, 0x42, 0x43 
        };

        readonly private static ushort[] sandybridgeDesktopDevices = new ushort[] { 
            0x10c, 0x108 
        };

        readonly private static ushort[] sandybridgeMobileDevices = new ushort[] { 
            0x100, 0x104 
        };

        readonly private static ushort[] sandybridgeEDesktopDevices = new ushort[] { 
            0x3c00, 0x3c01 
        };

        readonly private static ushort[] ivybridgeDevices = new ushort[]{ 
            0x150, 0x154 
        };

        readonly private static ushort[] haswellUltDevices = new ushort[]{
            0xA00, 0xA04 
        };

        readonly private static ushort[] haswellDevices = new ushort[]{
            0xC00, 0xC04, 0xC08
        };

        readonly private static ushort[] crystalWellDevices = new ushort[]{
            0xD00, 0xD04
        };

        readonly private static ushort[] haswellEDevices = new ushort[]{
            0x2F00
        };

        readonly private static ushort[] ivytownDevices = new ushort[]{
            0xE00
        };

        readonly private static ushort[] broadwellDevices = new ushort[] { 
            0x1600, 0x1604, 0x1610, 0x1614 
        }; 

        readonly private static ushort[] broadwellEDevices = new ushort[] { 
            0x1608, 0x1618, 0x6F00 
        }; 
        readonly private static ushort[] skylakeDevices = new ushort[] { 
            0x190c, 0x1904, 0x1910, 0x190f, 0x191f, 0x1908, 0x1918
        }; 
        readonly private static ushort[] kabylakeDevices = new ushort[] { 
            0x5900, 0x5904, 0x5908, 0x590c, 0x590f, 0x5910, 0x5918, 0x591F
        };
        readonly private static ushort[] skylakeEDevices = new ushort[]{
            0x2020, 0x2030
        };
        readonly private static ushort[] coffeelakeDevices = new ushort[]{
            0x3E0F, 0x3E10, 0x3E18, 0x3E1F, 0x3E20, 0x3E30, 0x3E31, 0x3E32, 0x3E33, 0x3EC2, 0x3EC4, 0x3EC6, 0x3ECC, 0x3ECA, 0x3ED0
        }; 

        /// <summary>
        /// Compared as raw text after DEV_, before the hex conversion, so the match is
        /// case-sensitive: a DEV field of 193b would not set the GT4 flag.
        /// </summary>
        private static readonly string[] Gt4DeviceID = new string[]{"193B","1932"}; 
        #endregion Constants

        #region Properties
        
        /// <summary>
        /// Accessor to ensure that chipset is supported
        /// </summary>
        public bool IsXtuSupported
        {
            // True only after an id matched a codename entry, because every entry passes true and
            // a miss leaves false.
            get { return xtuSupported; }
        }

        public bool IsiGfxPresent
        {
            // Set by GetGraphicsInfo when a VEN_8086 hardware id carries a CC field whose first
            // two hex digits are 03.
            get { return this.graphicsSupported; }
        }

        public bool IsGt4Enable
        {
            get {
                // Set during GetPlatformId for any VEN_8086 PCI device whose DEV text is in
                // Gt4DeviceID, whether or not that id matches a codename table.
                return this.gfxT4Enabled;
            }
        }

        public PlatformType TypeOfPlatform
        {
            get { return platformType; }
        }

        public PlatformName Platform
        {
            get { return platformName; }
        }

        public ProcessorName Processor
        {
            get { return procName; }
        }

        /// <summary>
        /// Not Relevant to Windows Implementation
        /// </summary>
        public string MemoryInfoString
        {
            // Returns String.Empty rather than null, as do the three properties below, so callers
            // need no null check.
            get { return String.Empty; }
        }
        
        /// <summary>
        /// Not Relevant to Windows Implementation
        /// </summary>
        public string PlatformInfoString
        {
            get { return String.Empty; }
        }
        
        /// <summary>
        /// Not Relevant to Windows Implementation
        /// </summary>
        public string MotherboardInfoString
        {
            get { return String.Empty; }
        }
        
        /// <summary>
        /// Not Relevant to Windows Implementation
        /// </summary>
        public string CpuInfoString
        {
            get { return String.Empty; }
        }

        #endregion Properties
        #region Private Variables

        /// <summary>
        /// Static, so the WMI result is shared by every instance in the process and queried only
        /// until one attempt succeeds; null means the query has not run or has failed.
        /// </summary>
        private static ManagementObjectCollection wmiObjectList = null;

        private PlatformName platformName;
        private ProcessorName procName;
        private PlatformType platformType;
        private bool graphicsSupported;
        private bool xtuSupported;
        private bool gfxT4Enabled;

        #endregion Private Variables

        #region Private Methods

        private const string WmiNamespace = @"\root\cimv2";
        /// <summary>
        /// Asks only for HardwareID and DeviceID, the two properties the later scans read.
        /// </summary>
        private const string WqlQuery = "Select HardwareID, DeviceID from Win32_PnPEntity";

        private static void GetObjectCollection()
        {
            try
            {
                // Skips the query when an earlier call already filled the collection; a failed
                // attempt leaves it null, so a later construction tries again.
                if (wmiObjectList == null)
                {
                    Log.LogInformation("Creating WMI Object Searcher - Namespace = {0} Query = \"{1}\"", WmiNamespace, WqlQuery);

                    var options = new ConnectionOptions();
                    ManagementScope enumScope = new ManagementScope(WmiNamespace, options);
                    ObjectQuery objectQuery = new ObjectQuery(WqlQuery);

                    // The searcher is disposed once Get returns; the returned collection is kept
                    // in the static field and enumerated later by both scans.
                    using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(enumScope, objectQuery))
                    {
                        wmiObjectList = searcher.Get();
                    }

                    Log.LogInformation("Search Object Created - Object List Retrieved");
                }
            }
            catch (Exception ex)
            {
                // The error is only logged, so construction continues and the collection may still
                // be null.
                Log.LogError(ex + "Exception thrown while retrieving WMI object collection for query: " + WqlQuery);
            }
        }

        /// <summary>
        /// Returns the DEV value of every VEN_8086 PCI device, parsed as hex, in WMI enumeration
        /// order, and sets gfxT4Enabled as a side effect. Example:
        /// PCI\VEN_8086&amp;DEV_0C04&amp;... splits on backslash into PCI and
        /// VEN_8086&amp;DEV_0C04&amp;..., then on &amp; into VEN_8086 and DEV_0C04, then on
        /// underscore into 0C04, which converts to 0x0C04.
        /// </summary>
        private List<UInt16> GetPlatformId()
        {
            List<UInt16> ret = new List<UInt16>();
            // Reset first so the flag reflects only this scan.
            this.gfxT4Enabled = false;

            try
            {
                Contract.Assert(wmiObjectList != null, "WMI object collection must not be null.");

                Log.LogInformation("Searching object list for platform ID");

                foreach (ManagementBaseObject query in wmiObjectList)
                {
                    // A device with no DeviceID, a PCI id with no second backslash-separated part,
                    // or a DEV field without an underscore throws here or below, which ends the
                    // scan for all remaining devices.
                    String[] id = ((string)query["DeviceID"]).Split(new Char[] { '\\' });
                    String[] section = null;
                    UInt16 deviceId = 0;

                    if ((id.Length > 0) && (id[0] == "PCI"))
                    {
                        // Extract VEN and DEV fields, e.g. VEN_8086
                        section = id[1].Split(new Char[] { '&' });

                        // The vendor must be the first &-separated field and match exactly,
                        // including case; section[1] is taken to be the DEV field.
                        if (section.Length >= 2 && section[0] == "VEN_8086")
                        {
                            string devID =  section[1].Split(new Char[] { '_' })[1];
                            if (Gt4DeviceID.Contains(devID))
                            {
                                this.gfxT4Enabled = true;
                            }
                            // Grab only the DEV field, e.g. section[1]
                            deviceId = Convert.ToUInt16(section[1].Split(new Char[] { '_' })[1], 16);
                            // The value was parsed by Convert.ToUInt16 in base 16, so text that is
                            // not hex or has more than four digits throws and aborts the scan; a
                            // repeated id is added again.
                            ret.Add(deviceId);
                            Log.LogInformation("Found possible platform ID on system: " + section[1].Split(new Char[] { '_' })[1]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Ids collected before the failure are still returned, so a partial list can still
                // produce a match.
                Log.LogError("Failed to get platform device Id via WMI.");
                Log.LogError(ex.ToString());
            }

            Log.LogInformation("Found {0} possible Platform ID(s)", ret.Count);
            return ret;
        }

        /// <summary>
        /// Sets graphicsSupported and returns at the first VEN_8086 hardware id whose CC field
        /// starts with 03. Example: PCI\VEN_8086&amp;DEV_0C04&amp;CC_030000 gives the fields
        /// VEN_8086, DEV_0C04 and CC_030000; CC_030000 splits into 030000, whose first two digits
        /// parse to 3, so the flag is set.
        /// </summary>
        private void GetGraphicsInfo()
        {
            this.graphicsSupported = false;

            try
            {
                Contract.Assert(wmiObjectList != null, "WMI object collection must not be null.");

                Log.LogInformation("Searching object list for integrated graphics devices");


                foreach (ManagementBaseObject query in wmiObjectList)
                {
                    // HardwareID is read as a string array, unlike DeviceID; devices with no
                    // HardwareID value are skipped.
                    String[] ids = (String[])query["HardwareID"];

                    if (ids != null)
                    {
                        foreach (String id in ids)
                        {
                            String[] section = null;

                            // Each hardware id is checked separately, so a device matches if any
                            // one of its ids has both the vendor field and a matching class code.
                            if (id.Split(new Char[] { '\\' }).Length > 0 && id.Split(new Char[] { '\\' })[0] == "PCI")
                            {
                                section = id.Split(new Char[] { '\\' })[1].Split(new Char[] { '&' });

                                // Unlike GetPlatformId, the CC field may sit in any position, so
                                // every &-separated field is checked.
                                if (section.Length >= 2 && section[0] == "VEN_8086")
                                {
                                    // Iterate over the PCI ID fields, checking if any
                                    // have "CC" as the prefix, which indicates the
                                    // Class Code. The lower 8-bits of the Class Code
                                    // (the next two digits) determine the device type, e.g. 03.
                                    for (int j = 0; j < section.Length; ++j)
                                    {
                                        String[] subsplit = section[j].Split(new Char[] { '_' });

                                        if (subsplit.Length >= 2 && subsplit[0] == "CC")
                                        {
                                            // Substring throws when the CC value is shorter than
                                            // two characters, ending the whole scan with
                                            // graphicsSupported still false.
                                            UInt32 devType = Convert.ToUInt32(subsplit[1].Substring(0, 2), 16);

                                            if (devType == 0x03)
                                            {
                                                Log.LogImportant("Platform detection found integrated graphics device");
                                                this.graphicsSupported = true;
                                                // Returning here skips the warning below, which
                                                // otherwise runs both after a full scan with no hit
                                                // and after a caught exception.
                                                return;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogError("Failed to obtain integrated graphics information via WMI.");
                Log.LogError(ex.ToString());
            }

            // Reached when no device matched or when the scan failed, so the warning does not
            // distinguish the two.
            Log.LogWarning("Platform detection did not find an integrated graphics device.");
        }
        #endregion
    }
}
