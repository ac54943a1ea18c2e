using System.Runtime.InteropServices;

namespace Lantatro.App.Managers
{
    /// <summary>
    /// Win32 SYSTEMTIME.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SystemTime
    {
        public ushort Year;
        public ushort Month;
        public ushort DayOfWeek;
        public ushort Day;
        public ushort Hour;
        public ushort Minute;
        public ushort Second;
        public ushort Milliseconds;
    }
}
