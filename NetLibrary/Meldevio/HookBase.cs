using System;
using System.Runtime.InteropServices;

namespace Meldevio
{
    /// <summary>
    /// This enumeration gives the kind of hook
    /// </summary>
    internal enum HookType
    {
        /// <summary>
        /// These match the Windows hook ids: 2 is WH_KEYBOARD and 7 is WH_MOUSE.
        /// </summary>
        Keyboard = 2,
        Mouse = 7
    }

    /// <summary>
    /// This delegate is called when Windows calls back a hook method
    /// </summary>
    /// <param name="nCode">specifies whether the hook procedure must process the message.</param>
    /// <param name="wParam">Specifies whether the message was sent by the current process.</param>
    /// <param name="lParam">Pointer to a structure that contains details about the message.</param>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    internal delegate IntPtr HookProc(int nCode, UIntPtr wParam, IntPtr lParam);
}
