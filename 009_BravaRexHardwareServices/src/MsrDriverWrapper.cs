namespace BravaRex.HardwareServices
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;
    using BravaRex.Common;
    using Microsoft.Win32.SafeHandles;

    /// <summary>
    /// The tuning driver (XTUComponent, or iocbios2) reached through DeviceIoControl on its device.
    /// </summary>
    public class MsrDriverWrapper : IDriverWrapper, IDisposable
    {
        static readonly string[] DevicePaths = { @"\\.\XTUComponent", @"\\.\iocbios2" };

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern SafeFileHandle CreateFile(string fileName, FileAccess access, FileShare share, IntPtr security, FileMode mode, uint flags, IntPtr template);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool DeviceIoControl(SafeFileHandle device, uint code, byte[] inBuffer, uint inSize, byte[] outBuffer, uint outSize, ref uint bytesReturned, IntPtr overlapped);

        readonly SafeFileHandle device;

        public MsrDriverWrapper()
        {
            foreach (string path in DevicePaths)
            {
                device = CreateFile(path, FileAccess.ReadWrite, FileShare.ReadWrite, IntPtr.Zero, FileMode.Open, 0, IntPtr.Zero);
                if (!device.IsInvalid)
                    return;
            }
            throw new DriverAccessException("The tuning driver cannot be opened", Marshal.GetLastWin32Error());
        }

        public long DeviceIoControl(uint ioControlCode, out long output)
        {
            byte[] outBuffer = new byte[8];
            long status = DeviceIoControl(ioControlCode, null, ref outBuffer);
            output = BitConverter.ToInt64(outBuffer, 0);
            return status;
        }

        public long DeviceIoControl(uint ioControlCode, byte[] inBuffer, ref byte[] outBuffer)
        {
            uint bytesReturned = 0;
            return DeviceIoControl(ioControlCode, inBuffer, (uint)(inBuffer?.Length ?? 0), ref outBuffer, (uint)(outBuffer?.Length ?? 0), ref bytesReturned, IntPtr.Zero);
        }

        public long DeviceIoControl(uint ioControlCode, byte[] inBuffer, uint inBufferSize, ref byte[] outBuffer, uint outBufferSize, ref uint bytesReturned, IntPtr overlapped)
        {
            return DeviceIoControl(device, ioControlCode, inBuffer, inBufferSize, outBuffer, outBufferSize, ref bytesReturned, overlapped)
                ? 0 : Marshal.GetLastWin32Error();
        }

        public void Dispose() => device.Dispose();
    }
}
