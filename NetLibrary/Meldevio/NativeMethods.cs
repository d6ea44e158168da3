using System;
using System.Runtime.InteropServices;

namespace Meldevio
{
    /// <summary>
    /// Win32 imports for the thread-local hooks.
    /// </summary>
    internal class NativeMethods
    {
        /// <summary>
        /// Returns IntPtr.Zero when the hook cannot be installed.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern IntPtr SetWindowsHookEx(HookType idHook,  // type of hook to install 
             HookProc lpfn,  // pointer to hook procedure 
             IntPtr hMod,  // handle to application instance 
             uint dwThreadId);  // identity of thread to install hook for 

        [DllImport("user32.dll")]
        internal static extern int UnhookWindowsHookEx(IntPtr hHook);  // handle to hook procedure to remove 

        [DllImport("user32.dll")]
        internal static extern IntPtr CallNextHookEx(IntPtr hHook,  // handle to current hook 
                int nCode,  // hook code passed to hook procedure 
                UIntPtr wParam,  // value passed to hook procedure 
                IntPtr lParam);  // value passed to hook procedure 

        /// <summary>
        /// Declared unsigned so the down flag arrives as bit 15 instead of as a sign.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern ushort GetKeyState(int nVirtKey);

        [DllImport("kernel32.dll")]
        internal static extern uint GetLastError();

        [DllImport("kernel32.dll")]
        internal static extern uint GetCurrentThreadId();
    }
}
