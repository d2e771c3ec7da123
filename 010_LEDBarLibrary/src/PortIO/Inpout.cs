/*
 * Wraps a native port I/O library through P/Invoke in public calls that report failure by
 * returning false instead of throwing. Each public wrapper catches load and entry-point errors
 * from the DLL, so a missing DLL shows up as false from all three public methods.
 */
namespace PortIO
{
    using System;
    using System.Runtime.InteropServices;

    public class Inpout
    {
        #region ===== DLL port I/O =====
  
        [DllImport("inpout32.dll")]
        private static extern UInt32 IsInpOutDriverOpen();

        [DllImport("inpout32.dll")]
        private static extern void Out32(short PortAddress, short Data);

        [DllImport("inpout32.dll")]
        private static extern short Inp32(short PortAddress);

        [DllImport("inpout32.dll")]
        private static extern void DlPortWritePortUshort(short PortAddress, UInt16 Data);

        [DllImport("inpout32.dll")]
        private static extern UInt16 DlPortReadPortUshort(short PortAddress);

        #endregion

        /// <summary>
        /// False when the DLL call throws or when the driver reports it is not open by returning 0.
        /// </summary>
        public static bool IsInpOutDriverAvailable()
        {
            try
            {
                if (IsInpOutDriverOpen() == 0)
                {
                    /* driver not available */
                    return false;
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// True means only that Out32 did not throw; nothing is read back to confirm the write.
        /// </summary>
        public static bool Write(short portAddr, short data)
        {
            try
            {
                Out32(portAddr, data);
            }
            catch
            {
                return false;
            }

            return true;
        }

        public static bool Read(short portAddr, out short data)
        {

            // Preset so that the out value is 0 when the call throws and false is returned.
            data = 0x0;

            try
            {
                data = Inp32(portAddr);
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
