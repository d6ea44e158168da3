/*
 * Watches the application's messages before they are dispatched and turns arrow-key presses and
 * left-button or mouse-move messages into events. Key events are only reported. A handled mouse
 * message on a control with a parent is consumed, so that control never receives it.
 */
using System.Windows.Forms;

namespace NewTool.WindowsForms.Editor
{
    class CaptureEvents : IMessageFilter
    {
        public const int WM_LBUTTONDOWN = 0x0201;
        public const int WM_LBUTTONUP = 0x0202;
        public const int WM_MOUSEMOVE = 0x0200;
        public const int WM_KEYDOWN = 0x0100;
        public const int VK_LEFT = 37;
        public const int VK_UP = 38;
        public const int VK_RIGHT = 39;
        public const int VK_DOWN = 40;

        public delegate void MouseEvent(Message message, Control control);
        public event MouseEvent MouseMessageReceived;

        public delegate void KeyEvent(Message message, int vKey);
        public event KeyEvent KeyMessageReceived;

        bool IsMouseMessage(int message)
        {
            return
                message == WM_LBUTTONDOWN ||
                message == WM_LBUTTONUP ||
                message == WM_MOUSEMOVE;
        }

        bool IsKeyMessage(int message)
        {
            return
                message == WM_KEYDOWN;
        }
        
        public bool PreFilterMessage(ref Message msg)
        {
            if (IsKeyMessage(msg.Msg))
            {
                // For WM_KEYDOWN, WParam carries the virtual-key code, e.g. 38 for the up arrow.
                int vKey = (int)msg.WParam;
                if (vKey == VK_LEFT || vKey == VK_UP || 
                    vKey == VK_RIGHT || vKey == VK_DOWN)
                {
                    KeyMessageReceived?.Invoke(msg, vKey);
                }
            }
            else if (IsMouseMessage(msg.Msg))
            {
                Control control = Control.FromHandle(msg.HWnd);
                // Top-level windows, handles with no Control, and calls with no subscriber fall
                // through unchanged.
                if (MouseMessageReceived != null &&
                    control != null && control.Parent != null)
                {                    
                    MouseMessageReceived(msg, control);
                    return true;
                }
            }
            // False lets the message continue to its window.
            return false;
        }
    }
}
