/*
 * The native tunnel library's event codes and the functions it hands out through ModuleMain.
 */
using System;
using System.Runtime.InteropServices;

namespace Lantatro.App.Proxies
{
    public enum EventType
    {
        EventConnected = 0
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void SXEventCallback(IntPtr arg, int @event);

    /// <summary>
    /// Starts relaying from local to remote, both "address:port"; returns 0 once started.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    public delegate int ServerStart(string localAddress, string remoteAddress, SXEventCallback callback, IntPtr arg);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ServerStop();

    /// <summary>
    /// Fills the two slots with the start and stop functions.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void CallModuleMain(IntPtr slots);
}
