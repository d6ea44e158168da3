/*
 * Subclasses an existing control's window handle so its messages pass through WndProc before the
 * default handling. Right-button releases in the non-client area, hit tests above the client area,
 * and minimize or maximize system commands are answered with zero and never reach the base
 * procedure. Every other message is forwarded unchanged.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace NewTool.WindowsForms.Editor
{
    class InterceptWindow : NativeWindow
    {
        const int WM_SYSCOMMAND = 0x0112;
        const int WM_NCRBUTTONUP = 0xA5;  //Right mouse no client area
        const int WM_NCHITTEST = 0x84;
        const int WM_LBUTTONDOWN = 0x0201;
        const int WM_LBUTTONUP = 0x0202;
        const int WM_MOUSEMOVE = 0x0200;
        const int SC_MINIMIZE = 0xF020;
        const int SC_MAXIMIZE = 0xF030;

        public InterceptWindow(Control host)
        {
            this.host = host;
            this.AssignHandle(host.Handle);
        }

        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            if (m.Msg == WM_NCRBUTTONUP)
            {
                m.Result = IntPtr.Zero;
                return;
            }
            else if (m.Msg == WM_NCHITTEST)
            {
                // LParam packs screen coordinates, with x in the low word and y in the high word;
                // the short casts keep negative coordinates signed, so 0xFFFF becomes -1 rather
                // than 65535.
                int x = (short)((int)m.LParam);
                int y = (short)((int)m.LParam >> 0x10);
                Point point = host.PointToClient(new Point(x, y));
                // Points above the client top, such as the caption, get result 0, which is
                // HTNOWHERE in Win32.
                if (point.Y < 0)
                {
                    m.Result = IntPtr.Zero;
                    return;
                }
            }
            else if (m.Msg == WM_SYSCOMMAND)
            {
                if (m.WParam.ToInt32() == SC_MINIMIZE ||
                    m.WParam.ToInt32() == SC_MAXIMIZE)
                {
                    m.Result = IntPtr.Zero;
                    return;
                }
            }
            base.WndProc(ref m);
        }

        Control host;
    }
}
