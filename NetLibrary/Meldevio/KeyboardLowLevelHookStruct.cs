/*
 * Sequential low-level keyboard hook record: virtual key, scan code, flags, time and extra info.
 */
using System;
using System.Windows.Forms;

namespace Meldevio
{
    internal struct KeyboardLowLevelHookStruct
    {
        public int vkCode;
        public int scanCode;
        public int flags;
        public int time;
        public IntPtr dwExtraInfo;
    }
}
