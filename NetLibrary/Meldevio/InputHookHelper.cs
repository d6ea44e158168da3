/*
 * Installs mouse and keyboard hooks local to the calling thread and turns each hooked message into
 * a .NET event. InstallHooks registers MouseProc and KeyboardProc through SetWindowsHookEx.
 * Windows then calls them for that thread's input. Each one raises MouseMessage or KeyboardMessage
 * and then passes the message on with CallNextHookEx. Mouse events carry a button-and-modifier
 * mask that GetKeyStates builds from current key states, plus the WinForms control that owns the
 * target window. UninstallHooks, Dispose or the finalizer remove both hooks.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;


namespace Meldevio
{
    public class InputHookHelper : IDisposable
    {
        public IntPtr MouseHook { get; private set; } = IntPtr.Zero;
        public IntPtr KeyboardHook { get; private set; } = IntPtr.Zero;

        public event EventHandler<MouseMessageEventArgs> MouseMessage;
        public event EventHandler<KeyboardMessageEventArgs> KeyboardMessage;

        /// <summary>
        /// The callbacks live in fields for the whole life of the instance, so the garbage
        /// collector can't free the delegates while Windows still holds pointers to them.
        /// </summary>
        private HookProc msProc;
        private HookProc kbProc;
        private bool disposedValue;

        public InputHookHelper()
		{
			msProc = MouseProc;
			kbProc = KeyboardProc;
        }

		~InputHookHelper()
		{
			this.Dispose(false);
		}

		protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                UninstallHooks();
                this.disposedValue = true;
            }
        }

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		public void InstallHooks()
		{
			// Each hook is installed only while its handle is zero, so repeated calls don't stack
			// hooks. A zero module handle plus the current thread id makes the hook local to this
			// thread.
			if (MouseHook == IntPtr.Zero)
			{
				MouseHook = NativeMethods.SetWindowsHookEx(HookType.Mouse, msProc, IntPtr.Zero, NativeMethods.GetCurrentThreadId());
			}

			if (KeyboardHook == IntPtr.Zero)
			{
				KeyboardHook = NativeMethods.SetWindowsHookEx(HookType.Keyboard, kbProc, IntPtr.Zero, NativeMethods.GetCurrentThreadId());
			}
		}
        public void UninstallHooks()
        {
            NativeMethods.UnhookWindowsHookEx(MouseHook);
            NativeMethods.UnhookWindowsHookEx(KeyboardHook);

			MouseHook = IntPtr.Zero;
			KeyboardHook = IntPtr.Zero;
        }

        private bool IsKeyDown(uint value)
        {
            // GetKeyState sets the top bit of its 16-bit result while the key is down, and bit 0
            // only tracks the toggle state. For 0x8001 the shift gives 1 (down), and for 0x0001 it
            // gives 0.
            return (value >> 15) != 0;
        }
        /// <summary>
        /// The literals 2, 4, 16, 32 and 64 match the Windows mouse-message wParam bits for right
        /// button, Shift, middle button and the two extra buttons. With the right button and Shift
        /// held, the result is 2 + 4 = 6.
        /// </summary>
        public int GetKeyStates()
        {
            int keyStates = 0;

            if (IsKeyDown(NativeMethods.GetKeyState((int)KeyCode.VK_LBUTTON)))
            {
                keyStates += MK.LBUTTON;
            }

            if (IsKeyDown(NativeMethods.GetKeyState((int)KeyCode.VK_RBUTTON)))
            {
                keyStates += 2;
            }

            if (IsKeyDown(NativeMethods.GetKeyState((int)KeyCode.VK_SHIFT)))
            {
                keyStates += 4;
            }

            if (IsKeyDown(NativeMethods.GetKeyState((int)KeyCode.VK_CONTROL)))
            {
                keyStates += MK.CONTROL;
            }

            if (IsKeyDown(NativeMethods.GetKeyState((int)KeyCode.VK_MBUTTON)))
            {
                keyStates += 16;
            }
            
            if (IsKeyDown(NativeMethods.GetKeyState((int)KeyCode.VK_XBUTTON1)))
            {
                keyStates += 32;
            }

            if (IsKeyDown(NativeMethods.GetKeyState((int)KeyCode.VK_XBUTTON2)))
            {
                keyStates += 64;
            }

            return keyStates;
        }

        private IntPtr MouseProc(int nCode, UIntPtr wParam, IntPtr lParam)
        {
            if (nCode >= 0)
            {
                MouseHookStruct mouseHookStruct = (MouseHookStruct)Marshal.PtrToStructure(lParam, typeof(MouseHookStruct));

                Control ctrl = Control.FromHandle(mouseHookStruct.hwnd);

                MouseMessage?.Invoke(this, new MouseMessageEventArgs((MouseMessage)(uint)wParam, GetKeyStates(), mouseHookStruct.pt, ctrl));
            }

            return NativeMethods.CallNextHookEx(IntPtr.Zero, nCode, wParam, lParam);
        }

        private IntPtr KeyboardProc(int nCode, UIntPtr wParam, IntPtr lParam)
        {
            if (nCode >= 0)
            {
                // wParam holds the key code. Bit 31 of lParam is set when the key is released and
                // bit 29 while Alt is held, which give the WM_KEYUP and WM_SYSKEYDOWN kinds.
                long flags = lParam.ToInt64();
                // Masking each shift with 1 keeps a single bit even when ToInt64 sign-extends a
                // 32-bit lParam. A press yields KeyDown, a release KeyDown + 1, an Alt press
                // KeyDown + 4 and an Alt release KeyDown + 5.
                KeyboardMessage?.Invoke(this, new KeyboardMessageEventArgs((KeyboardMessage)((int)Meldevio.KeyboardMessage.KeyDown + ((flags >> 31) & 1) + ((flags >> 29) & 1) * 4), lParam));
            }

            return NativeMethods.CallNextHookEx(IntPtr.Zero, nCode, wParam, lParam);
        }
    }

    /// <summary>
    /// WParam here holds the GetKeyStates mask, not the hook's own wParam. Control is null when the
    /// target window isn't a WinForms control.
    /// </summary>
    public class MouseMessageEventArgs : EventArgs
    {
        public MouseMessageEventArgs(MouseMessage messageType, int wParam, HookPoint point, Control control)
        {
            MessageType = messageType;
            WParam = wParam;
            Point = point;
            Control = control;
        }

        public MouseMessage MessageType { get; private set; }
        public int WParam { get; private set; }
        public HookPoint Point { get; private set; }
        public Control Control { get; private set; }
    }
    public class KeyboardMessageEventArgs : EventArgs
    {
        public KeyboardMessageEventArgs(KeyboardMessage keyboardMessage, IntPtr lParam)
        {
            MessageType = keyboardMessage;
            LParam = lParam;
        }

        public KeyboardMessage MessageType { get; private set; }
        public IntPtr LParam { get; private set; }
    }
}
