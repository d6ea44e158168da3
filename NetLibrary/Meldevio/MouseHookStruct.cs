/*
 * A screen point plus two mouse hook records: the regular one carries a window handle and hit-test
 * code, and the low-level one carries mouse data, flags and time.
 */
using System;
using System.Windows.Forms;

namespace Meldevio
{
    public struct HookPoint
    {
        public int x;
        public int y;
    }

    public struct MouseHookStruct
    {
        public HookPoint pt;
        public IntPtr hwnd;
        public uint wHitTestCode;
        public IntPtr dwExtraInfo;
    }

    public struct MouseLowLevelHookStruct 
    {
        public HookPoint pt;
        public int mouseData;
        public int flags;
        public int time;
        public IntPtr dwExtraInfo;
    }
}
