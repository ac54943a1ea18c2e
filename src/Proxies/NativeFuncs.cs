/*
 * Loads a native library at run time and binds its start and stop functions, which it reaches
 * through one exported entry point. The class is itself a TaskCompletionSource. The handler added
 * in the constructor completes Task with the first connection event, and Startup cancels Task when
 * loading or starting fails. A caller therefore awaits Task only after Startup returns true.
 * Dispose calls the stop function, drops both delegates and frees the handle given to start, so
 * after it Shutdown and Dispose invoke nothing.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace Lantatro.App.Proxies
{
    public class NativeFuncs : TaskCompletionSource<EventType>, IDisposable
    {
        [DllImport("kernel32", CharSet = CharSet.Auto, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        private static extern IntPtr LoadLibrary(string dllPath);

        [DllImport("kernel32", SetLastError = true)]
        private static extern IntPtr GetProcAddress(IntPtr handle, string procedureName);

        private readonly string _dllFilePath;
        private ServerStart? _serverStart;
        private ServerStop? _serverStop;
        private GCHandle _handle;
        public event SXEventCallback ConnectionEvent;

        public NativeFuncs(string dllFilePath)
        {
            _dllFilePath = dllFilePath;
            // The guard lets only the first event complete Task; SetResult on an already completed
            // source would throw.
            ConnectionEvent += (_, @event) =>
            {
                if (!Task.IsCompleted && !Task.IsCanceled && !Task.IsFaulted)
                {
                    SetResult((EventType)@event);
                }
            };
        }

        private bool LoadFunction()
        {
            try
            {
                IntPtr handle = LoadLibrary(_dllFilePath);
                if (handle == IntPtr.Zero)
                {
                    return false;
                }

                IntPtr address = GetProcAddress(handle, "ModuleMain");
                if (address == IntPtr.Zero)
                {
                    return false;
                }

                // ModuleMain receives the address of this pinned two-slot array and fills it: slot 0
                // is read as the start function and slot 1 as the stop function. A slot left zero
                // makes GetDelegateForFunctionPointer throw, and the catch turns that into false.
                IntPtr[] array = GC.AllocateArray<IntPtr>(2, pinned: true);
                (Marshal.GetDelegateForFunctionPointer(address, typeof(CallModuleMain)) as CallModuleMain)
                    ?.Invoke(Marshal.UnsafeAddrOfPinnedArrayElement(array, 0));
                
                _serverStart = Marshal.GetDelegateForFunctionPointer(array[0], typeof(ServerStart)) as ServerStart;
                _serverStop = Marshal.GetDelegateForFunctionPointer(array[1], typeof(ServerStop)) as ServerStop;

                return _serverStart != null && _serverStop != null;
            }
            catch (Exception)
            {
                Dispose();
                return false;
            }
        }

        public bool Startup(string localAddress, string remoteAddress)
        {
            if (!LoadFunction())
            {
                SetCanceled();
                Dispose();
                return false;
            }

            if (_serverStart == null || _serverStop == null)
            {
                SetCanceled();
                Dispose();
                return false;
            }

            // The handle given to the start function refers to this instance. The ConnectionEvent
            // delegate is passed as it stands at this call.
            GC.KeepAlive(this);
            _handle = GCHandle.Alloc(this);
            var instancePointer = GCHandle.ToIntPtr(_handle);
            int value = _serverStart(localAddress, remoteAddress, ConnectionEvent, instancePointer);
            // A return of zero means started; any other value cancels Task, disposes and returns
            // false.
            if (value == 0)
            {
                return true;
            }

            SetCanceled();
            Dispose();
            return false;
        }

        public void Shutdown()
        {
            try
            {
                _serverStop?.Invoke();
                _serverStop = null;
			    Dispose();
            }
            catch (Exception)
            {
            }
        }

        public void Dispose()
        {
            try
            {
                _serverStop?.Invoke();
                _serverStart = null;
                _serverStop = null;
                if (_handle.IsAllocated)
                {
                    _handle.Free();
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
