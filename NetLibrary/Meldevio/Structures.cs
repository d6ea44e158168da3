using System;
using System.Runtime.InteropServices;

namespace Meldevio {
    /// <summary>
    /// Field order and sizes must match the native layout exactly, or the marshaled fields read
    /// from the wrong offsets.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct MouseHookStruct {
        public HookPoint pt;                 // POINT structure with the x- and y-coordinates of the cursor, in screen coordinates
        public IntPtr hwnd;                  // HWND of the window which will receive the mouse message
        public uint wHitTestCode;       // specifies the hit-test code
        public IntPtr dwExtraInfo;           // ULONG_PTR pointer to additional information
    }

    // https://learn.microsoft.com/en-us/windows/win32/api/winuser/ns-winuser-msllhookstruct
    [StructLayout(LayoutKind.Sequential)]
    public struct MouseLowLevelHookStruct {
        public HookPoint pt;                 // POINT structure with the x- and y-coordinates of the cursor, in screen coordinates.
        /// <summary>
        /// Only the high 16 bits carry data, so the wheel delta is read as mouseData &gt;&gt; 16.
        /// </summary>
        public int mouseData;                // If the message is WM_XBUTTONDOWN, WM_XBUTTONUP, WM_MOUSEWHEEL, or WM_MOUSEHWHEEL, the high-order word of this DWORD member is the mouse data.
                                             // For the low-order word and other messages, this member is undefined.
        public int flags;                    // Event-injected flags.
        public int time;                     // Specifies the time stamp for this message.
        public IntPtr dwExtraInfo;           // Additional information associated with the message.
    }

    // https://learn.microsoft.com/en-us/windows/win32/winmsg/lowlevelmouseproc
    public enum MouseMessage {
        /// <summary>
        /// These values are the native WM_ message numbers and must not be renumbered, since they
        /// are compared with the wParam the hook receives.
        /// </summary>
        MouseMove = 512,
        LButtonDown = 513,
        LButtonUp = 514,
        RButtonDown = 516,
        RButtonUp = 517,
        MouseWheel = 522,
        MouseHWheel = 526,
    }

    /// <summary>
    /// Sequential layout is the default for a struct, so two ints match the native POINT layout.
    /// </summary>
    public struct HookPoint {
        public int x;
        public int y;
    }

    /// <summary>
    /// Only int and IntPtr fields, so the CharSet does not affect marshaling here.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct KeyboardLowLevelHookStruct {
        public int vkCode;
        public int scanCode;
        public int flags;
        public int time;
        public IntPtr dwExtraInfo;
    }

    // https://learn.microsoft.com/en-us/windows/win32/winmsg/about-messages-and-message-queues
    public enum KeyboardMessage {
        /// <summary>
        /// SysKeyDown covers keys pressed with Alt held, so both it and KeyDown must be checked.
        /// </summary>
        KeyDown = 256,
        KeyUp = 257,
        SysKeyDown = 260,
        SysKeyUp = 261,
    }

}
