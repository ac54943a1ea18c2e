/*
 * Switches the computer's time zone from an IANA or Windows zone identifier. ChangeTimeZone resolves the
 * identifier, fills the dynamic Win32 time-zone structure, and enables SeTimeZonePrivilege only
 * around the kernel32 call. On systems older than NT major version 6 it copies the shared leading
 * fields into the plain structure and uses the older API instead. After a successful call it
 * clears the framework's cached zone data so this process sees the new local zone.
 */
using System;
using System.Runtime.InteropServices;
using TimeZoneConverter;

namespace Lantatro.App.Managers
{
    internal static class TimeZoneManager
    {
        /// <summary>
        /// Fields are marshalled in declaration order, so their order and fixed string widths must
        /// match the Win32 dynamic time-zone structure; the plain structure below repeats its first
        /// seven fields.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct TimeZoneDynamicInformation
        {
            [MarshalAs(UnmanagedType.I4)] public int Bias;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string StandardName;
            public SystemTime StandardDate;
            [MarshalAs(UnmanagedType.I4)] public int StandardBias;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string DaylightName;
            public SystemTime DaylightDate;
            [MarshalAs(UnmanagedType.I4)] public int DaylightBias;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string TimeZoneKeyName;
            [MarshalAs(UnmanagedType.Bool)] public bool DynamicDaylightTimeDisabled;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct TimeZoneInformation
        {
            [MarshalAs(UnmanagedType.I4)] public int Bias;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string StandardName;
            public SystemTime StandardDate;
            [MarshalAs(UnmanagedType.I4)] public int StandardBias;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string DaylightName;
            public SystemTime DaylightDate;
            [MarshalAs(UnmanagedType.I4)] public int DaylightBias;
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern bool SetTimeZoneInformation([In]ref TimeZoneInformation lpTimeZoneInformation);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern bool SetDynamicTimeZoneInformation([In]ref TimeZoneDynamicInformation lpTimeZoneInformation);

        /// <summary>
        /// 修改时区
        /// </summary>
        /// <param name="timeZone">时区标识</param>
        public static bool ChangeTimeZone(string timeZone)
        {
            bool result;

            // An unknown identifier throws here, before any privilege is enabled.
            var tz = TZConvert.GetTimeZoneInfo(timeZone);
            // Bias is the minutes added to local time to reach UTC, hence the negated offset:
            // UTC+8 gives 480 minutes and a Bias of -480. The standard and daylight biases stay
            // zero, and the key name carries the zone's Id.
            var tzdi = new TimeZoneDynamicInformation
            {
                StandardName = tz.StandardName,
                DaylightName = tz.DaylightName,
                DaylightDate = new SystemTime() { }, // Must be set to empty
                StandardDate = new SystemTime() { }, // Must be set to empty
                TimeZoneKeyName = tz.Id,
                DynamicDaylightTimeDisabled = false,
                Bias = -Convert.ToInt32(tz.BaseUtcOffset.TotalMinutes)
            };
            TokenPrivilegesAccess.EnablePrivilege("SeTimeZonePrivilege");

            if (IsOldOsVersion())
            {
                var tzi = tzdi.ConvertToTimeZoneInformation();
                result = SetTimeZoneInformation(ref tzi);
            }
            else
            {
                result = SetDynamicTimeZoneInformation(ref tzdi);
            }

            // The privilege is dropped again whether or not the call succeeded.
            TokenPrivilegesAccess.DisablePrivilege("SeTimeZonePrivilege");

            if (result)
            {
                // Without this, TimeZoneInfo.Local would keep returning the zone cached before the
                // change.
                TimeZoneInfo.ClearCachedData();
            }

            return result;
        }

        private static bool IsOldOsVersion()
        {
            var osVersion = Environment.OSVersion;
            // Anything not NT-based, or NT before major version 6, counts as old and gets the
            // non-dynamic call.
            return osVersion.Platform != PlatformID.Win32NT || osVersion.Version.Major < 6;
        }

        private static TimeZoneInformation ConvertToTimeZoneInformation(this TimeZoneDynamicInformation tzdi) => new TimeZoneInformation
		{
            Bias = tzdi.Bias,
            DaylightBias = tzdi.DaylightBias,
            DaylightDate = tzdi.DaylightDate,
            DaylightName = tzdi.DaylightName,
            StandardBias = tzdi.StandardBias,
            StandardDate = tzdi.StandardDate,
            StandardName = tzdi.StandardName
        };
    }
}
