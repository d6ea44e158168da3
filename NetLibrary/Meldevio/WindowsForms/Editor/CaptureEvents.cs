/*
 * A message filter that intercepts arrow-key presses, left-button messages and mouse moves before
 * WinForms dispatches them, and hands them to subscribers instead. Returning true from
 * PreFilterMessage consumes the message, so the target control never sees it. Each mouse message
 * is resolved to the control that owns it. When the target is not a managed control, or is an
 * inner part of an up-down control, the filter steps up to the parent window.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;


namespace Meldevio.WindowsForms.Editor
{
    class CaptureEvents : IMessageFilter
    {
        public const int
            WM_LBUTTONDOWN = 0x201,
            WM_LBUTTONUP = 0x0202,
            WM_MOUSEMOVE = 0x200,
            WM_KEYDOWN = 0x0100,

            MK_LBUTTON = 1,

            VK_LEFT = 0x25,   //#define VK_LEFT           0x25
            VK_UP = 0x26,   //#define VK_UP             0x26
            VK_RIGHT = 0x27,   //#define VK_RIGHT          0x27
            VK_DOWN = 0x28;   //#define VK_DOWN           0x28

        [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        public static extern IntPtr GetParent(IntPtr hWnd);

        public delegate void MouseEvent(Message message, Control control);
        public delegate void KeyEvent(Message message, int vKey);

        public event MouseEvent MouseMessageReceived;
        public event KeyEvent KeyMessageReceived;

        private bool IsMouseMessage(int message)
        {
            if (message == WM_LBUTTONDOWN
                || message == WM_LBUTTONUP
                || message == WM_MOUSEMOVE)
                return true;

            return false;
        }
        private bool IsKeyMessage(int message)
        {
            if (message == WM_KEYDOWN)
                return true;
            return false;
        }

        private bool IsCombinedType(Control ctrl)
        {
            return ctrl.GetType().Name == "UpDownEdit"
                || ctrl.GetType().Name == "UpDownButtons";
        }

        public bool PreFilterMessage(ref Message msg)
        {
            if (IsKeyMessage(msg.Msg))
            {
                int key = msg.WParam.ToInt32();
                switch (key)
                {
                    case VK_LEFT:
                    case VK_UP:
                    case VK_RIGHT:
                    case VK_DOWN:
                        // Arrow-key presses are consumed here even when no handler is subscribed.
                        // Other keys fall through and the method returns false.
                        KeyMessageReceived?.Invoke(msg, key);
                        return true;
                }
            }
            else if (IsMouseMessage(msg.Msg))
            {
                // Could be the same as the CWP_ALL flag for the Message.HWnd field in the
                // CallWndProc hook procedure.
                // http://msdn.microsoft.com/library/en-us/winui/winui/windowsuserinterface/windowing/windowreference/windowfunctions/callwindowproc_a.asp

                Control ctrl = Control.FromHandle(msg.HWnd);
                // UpDownEdit and UpDownButtons are child windows inside an up-down control.
                // Mapping them to their parent window lets handlers see the whole control.
                if (ctrl == null || IsCombinedType(ctrl))
                {
                    IntPtr p = GetParent(msg.HWnd);
                    ctrl = Control.FromHandle(p);
                }

                // Mouse messages are consumed only when a handler exists and the control has a
                // parent. Messages for top-level windows and for unresolved handles pass through.
                if (MouseMessageReceived != null
                    && ctrl != null
                    && ctrl.Parent != null)
                {
                    MouseMessageReceived.Invoke(msg, ctrl);
                    return true;
                }
            }
            return false;
        }

    }
}
