namespace BravaRex.Common.Privileges
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Enables token privileges of the process for as long as it is held; Dispose turns off again
    /// those it turned on. Where the system has no such privileges it does nothing.
    /// </summary>
    public sealed class Privilege : IDisposable
    {
        const uint TOKEN_ADJUST_PRIVILEGES = 0x20;
        const uint TOKEN_QUERY = 0x8;
        const uint SE_PRIVILEGE_ENABLED = 0x2;

        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        struct TOKEN_PRIVILEGES
        {
            public uint PrivilegeCount;
            public long Luid;
            public uint Attributes;
        }

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool OpenProcessToken(IntPtr process, uint access, out IntPtr token);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool LookupPrivilegeValue(string system, string name, out long luid);

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool AdjustTokenPrivileges(IntPtr token, bool disableAll, ref TOKEN_PRIVILEGES state, int length, ref TOKEN_PRIVILEGES previous, out int returnLength);

        [DllImport("kernel32.dll")]
        static extern IntPtr GetCurrentProcess();

        [DllImport("kernel32.dll")]
        static extern bool CloseHandle(IntPtr handle);

        readonly IntPtr token;
        readonly List<long> enabled = new List<long>();

        Privilege(IntPtr token)
        {
            this.token = token;
        }

        public static Privilege ElevatePrivileges(string[] privileges)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return new Privilege(IntPtr.Zero);
            if (!OpenProcessToken(GetCurrentProcess(), TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, out IntPtr token))
                throw new Win32Exception(Marshal.GetLastWin32Error());
            var privilege = new Privilege(token);
            foreach (string name in privileges)
            {
                if (!LookupPrivilegeValue(null, name, out long luid))
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                var state = new TOKEN_PRIVILEGES { PrivilegeCount = 1, Luid = luid, Attributes = SE_PRIVILEGE_ENABLED };
                var previous = new TOKEN_PRIVILEGES();
                if (!AdjustTokenPrivileges(token, false, ref state, Marshal.SizeOf(state), ref previous, out _))
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                if (previous.PrivilegeCount == 1 && (previous.Attributes & SE_PRIVILEGE_ENABLED) == 0)
                    privilege.enabled.Add(luid);
            }
            return privilege;
        }

        public void Dispose()
        {
            if (token == IntPtr.Zero)
                return;
            foreach (long luid in enabled)
            {
                var state = new TOKEN_PRIVILEGES { PrivilegeCount = 1, Luid = luid, Attributes = 0 };
                var previous = new TOKEN_PRIVILEGES();
                AdjustTokenPrivileges(token, false, ref state, Marshal.SizeOf(state), ref previous, out _);
            }
            CloseHandle(token);
        }
    }
}
