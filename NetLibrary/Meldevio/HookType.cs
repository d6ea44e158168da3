namespace Meldevio {
    /// <summary>
    /// These values are passed straight to SetWindowsHookEx as idHook.
    /// </summary>
    internal enum HookType : int {
        Keyboard = 2,   // WH_KEYBOARD
        Mouse = 7,      // WH_MOUSE
    }
}
