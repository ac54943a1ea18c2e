/*
 * The iphlpapi call that lists TCP connections with their owning process, and its row layouts.
 */
using System;
using System.Runtime.InteropServices;

namespace Lantatro.App.Proxies
{
    public static class NativeMethods
    {
        public enum TCP_TABLE_OPTIONS
        {
            TCP_TABLE_BASIC_LISTENER,
            TCP_TABLE_BASIC_CONNECTIONS,
            TCP_TABLE_BASIC_ALL,
            TCP_TABLE_OWNER_PID_LISTENER,
            TCP_TABLE_OWNER_PID_CONNECTIONS,
            TCP_TABLE_OWNER_PID_ALL,
            TCP_TABLE_OWNER_MODULE_LISTENER,
            TCP_TABLE_OWNER_MODULE_CONNECTIONS,
            TCP_TABLE_OWNER_MODULE_ALL
        }

        [DllImport("iphlpapi.dll", SetLastError = true)]
        public static extern uint GetExtendedTcpTable(IntPtr pTcpTable, ref int dwOutBufLen, bool sort, int ipVersion, TCP_TABLE_OPTIONS tblClass, int reserved);
    }

    /// <summary>
    /// MIB_TCPROW_OWNER_PID; ports are in network byte order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct TcpRow
    {
        public uint state;
        public uint localAddr;
        public uint localPort;
        public uint remoteAddr;
        public uint remotePort;
        public int owningPid;
    }

    /// <summary>
    /// MIB_TCP6ROW_OWNER_PID; ports are in network byte order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct Tcp6Row
    {
        public fixed byte localAddr[16];
        public uint localScopeId;
        public uint localPort;
        public fixed byte remoteAddr[16];
        public uint remoteScopeId;
        public uint remotePort;
        public uint state;
        public int owningPid;
    }
}
