/*
 * Sets the Windows system proxy in the user's Internet Settings and tells WinINet to reload them,
 * so browsers see the change at once.
 */
using Lantatro.App.Proxies;
using Microsoft.Win32;
using System;
using System.Runtime.InteropServices;

namespace Lantatro.App.Managers
{
    public class SystemProxyManager
    {
        private const string INTERNET_SETTINGS = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";
        private const int INTERNET_OPTION_SETTINGS_CHANGED = 39;
        private const int INTERNET_OPTION_REFRESH = 37;

        [DllImport("wininet.dll", SetLastError = true)]
        private static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int dwBufferLength);

        public void SetProxy(string host, int port, ProxyProtocolType protocolType)
        {
            var value = protocolType == ProxyProtocolType.AllHttp
                ? $"{new HttpSystemProxyValue(host, port, ProxyProtocolType.Http)};{new HttpSystemProxyValue(host, port, ProxyProtocolType.Https)}"
                : $"{new HttpSystemProxyValue(host, port, protocolType)}";
            using (var key = Registry.CurrentUser.CreateSubKey(INTERNET_SETTINGS))
            {
                key.SetValue("ProxyServer", value);
                key.SetValue("ProxyEnable", 1, RegistryValueKind.DWord);
            }
            Refresh();
        }

        /// <summary>
        /// Addresses that bypass the proxy, separated by semicolons.
        /// </summary>
        public void SetProxyOverride(string proxyOverride)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(INTERNET_SETTINGS))
            {
                key.SetValue("ProxyOverride", proxyOverride);
            }
            Refresh();
        }

        public void DisableAllProxy()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(INTERNET_SETTINGS))
            {
                key.SetValue("ProxyEnable", 0, RegistryValueKind.DWord);
                key.DeleteValue("ProxyServer", false);
            }
            Refresh();
        }

        private static void Refresh()
        {
            InternetSetOption(IntPtr.Zero, INTERNET_OPTION_SETTINGS_CHANGED, IntPtr.Zero, 0);
            InternetSetOption(IntPtr.Zero, INTERNET_OPTION_REFRESH, IntPtr.Zero, 0);
        }
    }
}
