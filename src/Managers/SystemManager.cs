/*
 * Facts about this computer: the IPv4 address of a network interface, and the program behind a
 * process.
 */
using Lantatro.App.Models;
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Lantatro.App.Managers
{
    public static class SystemManager
    {
        /// <summary>
        /// The IPv4 address of the first interface of this type that is up, or null.
        /// </summary>
        public static string GetLocalIPv4(NetworkInterfaceType type)
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(x => x.NetworkInterfaceType == type && x.OperationalStatus == OperationalStatus.Up)
                .SelectMany(x => x.GetIPProperties().UnicastAddresses)
                .FirstOrDefault(x => x.Address.AddressFamily == AddressFamily.InterNetwork)?
                .Address.ToString();
        }

        /// <summary>
        /// The path and name of the program a process runs, or null when it can't be read.
        /// </summary>
        public static AppInfo GetApplicationInfo(int pid)
        {
            try
            {
                using var process = Process.GetProcessById(pid);
                return new AppInfo
                {
                    Path = process.MainModule?.FileName,
                    Name = process.ProcessName
                };
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
