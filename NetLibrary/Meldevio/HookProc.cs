using System;

namespace Meldevio {
    /// <summary>
    /// A delegate passed as a hook must stay referenced for as long as the hook is installed, or
    /// collection frees its thunk.
    /// </summary>
    [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Winapi)]
    internal delegate IntPtr HookProc(int nCode, UIntPtr wParam, IntPtr lParam);

}
