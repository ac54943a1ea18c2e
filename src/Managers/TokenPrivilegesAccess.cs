/*
 * Enables or disables one privilege, such as SeTimeZonePrivilege, in the token of this process.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Lantatro.App.Managers
{
    internal static class TokenPrivilegesAccess
    {
        private const int TOKEN_QUERY = 0x0008;
        private const int TOKEN_ADJUST_PRIVILEGES = 0x0020;
        private const int SE_PRIVILEGE_ENABLED = 0x0002;

        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct TokenPrivileges
        {
            public int PrivilegeCount;
            public long Luid;
            public int Attributes;
        }

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr processHandle, int desiredAccess, out IntPtr tokenHandle);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool LookupPrivilegeValue(string systemName, string name, out long luid);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool AdjustTokenPrivileges(IntPtr tokenHandle, bool disableAllPrivileges, ref TokenPrivileges newState, int bufferLength, IntPtr previousState, IntPtr returnLength);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        public static bool EnablePrivilege(string privilege) => SetPrivilege(privilege, SE_PRIVILEGE_ENABLED);

        public static bool DisablePrivilege(string privilege) => SetPrivilege(privilege, 0);

        private static bool SetPrivilege(string privilege, int attributes)
        {
            if (!OpenProcessToken(Process.GetCurrentProcess().Handle, TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, out var token))
            {
                return false;
            }
            try
            {
                var state = new TokenPrivileges { PrivilegeCount = 1, Attributes = attributes };
                return LookupPrivilegeValue(null, privilege, out state.Luid) &&
                       AdjustTokenPrivileges(token, false, ref state, 0, IntPtr.Zero, IntPtr.Zero);
            }
            finally
            {
                CloseHandle(token);
            }
        }
    }
}
