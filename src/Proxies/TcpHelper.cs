/*
 * Finds the process that owns a local TCP port by reading the OS TCP table, and picks the first
 * port in a range that no TCP connection, TCP listener or UDP listener is using.
 * GetProcessIdByLocalPort sizes a native buffer, fills it, scans its rows for the port in network
 * byte order, and frees the buffer. Both methods return 0 when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Lantatro.App.Proxies
{
    public class TcpHelper
    {
        public static int GetProcessIdByLocalPort(AddressFamily addressFamily, int localPort)
        {
            IntPtr tcpTable = IntPtr.Zero;
            int tableSize = 0;
            // Any family other than InterNetwork is treated as IPv6.
            int addressFamilyInt = (int)(addressFamily == AddressFamily.InterNetwork ? AddressFamily.InterNetwork : AddressFamily.InterNetworkV6);
            // The first call passes no buffer, only to learn the needed size through tableSize; a
            // zero return here ends the lookup with 0.
            if (NativeMethods.GetExtendedTcpTable(tcpTable, ref tableSize, false, addressFamilyInt, NativeMethods.TCP_TABLE_OPTIONS.TCP_TABLE_OWNER_PID_ALL, 0) == 0)
            {
                return 0;
            }

            try
            {
                tcpTable = System.Runtime.InteropServices.Marshal.AllocHGlobal(tableSize);
                // A non-zero return, as when the table grew since the first call, leaves the buffer
                // unfilled and ends the lookup with 0.
                if (NativeMethods.GetExtendedTcpTable(tcpTable, ref tableSize, true, addressFamilyInt, NativeMethods.TCP_TABLE_OPTIONS.TCP_TABLE_OWNER_PID_ALL, 0) != 0)
                {
                    return 0;
                }

                // The table starts with a 4-byte row count and the rows follow it, which is why
                // both row pointers below begin at tcpTable + 4.
                var rowCount = (int)System.Runtime.InteropServices.Marshal.PtrToStructure(tcpTable, typeof(int));
                // Example: port 1880 is 0x0758 and becomes 0x5807, the byte order in which the
                // table stores local ports.
                uint port = ToNetworkByteOrder((uint)localPort);
                if (addressFamily == AddressFamily.InterNetwork)
                {
                    unsafe
                    {
                        var tcpPtr = (TcpRow*)(tcpTable + 4).ToPointer();
                        for (int i = 0; i < rowCount; i++)
                        {
                            // Rows in every state are scanned, so the first match wins, whether it
                            // is a listener or a connection.
                            if (tcpPtr->localPort == port)
                            {
                                return tcpPtr->owningPid;
                            }
                            tcpPtr++;
                        }
                    }
                }
                else
                {
                    unsafe
                    {

                        var tcp6Ptr = (Tcp6Row*)(tcpTable + 4).ToPointer();
                        for (int i = 0; i < rowCount; i++)
                        {
                            if (tcp6Ptr->localPort == port)
                            {
                                return tcp6Ptr->owningPid;
                            }
                            tcp6Ptr++;
                        }
                    }
                }
            }
            finally
            {
                if (tcpTable != IntPtr.Zero)
                {
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(tcpTable);
                }
            }

            return 0;
        }

        static uint ToNetworkByteOrder(uint port)
        {
            // Swaps the two bytes in each 16-bit half; only the low half matters for a port.
            return ((((port >> 8) & 0x00FF00FF) | ((port << 8) & 0xFF00FF00)));

        }

        public static int GetAvailablePort(int startingPort, int endingPort)
        {
            var portArray = new List<int>();

            var properties = IPGlobalProperties.GetIPGlobalProperties();

            //获取活动TCP连接
            var connections = properties.GetActiveTcpConnections();
            portArray.AddRange(from n in connections
                               where n.LocalEndPoint.Port >= startingPort
                               select n.LocalEndPoint.Port);

            //获取活动TCP监听器
            var endPoints = properties.GetActiveTcpListeners();
            portArray.AddRange(from n in endPoints
                               where n.Port >= startingPort
                               select n.Port);

            //获取活动UDP监听器
            endPoints = properties.GetActiveUdpListeners();
            portArray.AddRange(from n in endPoints
                               where n.Port >= startingPort
                               select n.Port);

            portArray.Sort();

            // The end is exclusive: with 5000 and 5005, ports 5000 to 5004 are tried.
            for (int i = startingPort; i < endingPort; i++)
                if (!portArray.Contains(i))
                    return i;

            return 0;
        }
    }
}
