namespace BravaRex.Common
{
    using System;
    using System.Runtime.InteropServices;

    public static class DriverHelpers
    {
        const uint FileDeviceUnknown = 0x22;
        const uint MethodBuffered = 0;
        const uint FileAnyAccess = 0;

        /// <summary>
        /// The Windows CTL_CODE macro.
        /// </summary>
        public static uint CTL_CODE(uint deviceType, uint function, uint method, uint access)
        {
            return (deviceType << 16) | (access << 14) | (function << 2) | method;
        }

        /// <summary>
        /// The control code of a function of the tuning driver.
        /// </summary>
        public static uint CreateCode(uint function)
        {
            return CTL_CODE(FileDeviceUnknown, function, MethodBuffered, FileAnyAccess);
        }
    }

    /// <summary>
    /// Driver requests and answers as the raw bytes of their structures.
    /// </summary>
    public static class StructSerializer
    {
        public static byte[] RawSerialize(object value)
        {
            int size = Marshal.SizeOf(value);
            byte[] bytes = new byte[size];
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(value, buffer, false);
                Marshal.Copy(buffer, bytes, 0, size);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
            return bytes;
        }

        public static T RawDeserialize<T>(byte[] data, int position)
        {
            int size = Marshal.SizeOf(typeof(T));
            if (data == null || position < 0 || position + size > data.Length)
                throw new ArgumentException("The data is shorter than " + typeof(T).Name);
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                return (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject() + position, typeof(T));
            }
            finally
            {
                handle.Free();
            }
        }
    }
}
