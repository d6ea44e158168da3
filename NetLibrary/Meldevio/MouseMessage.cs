/*
 * Window message ids for mouse movement, left and right button changes, and both wheels.
 */
using System.Windows.Forms;

namespace Meldevio
{
    public enum MouseMessage
    {
        MouseMove = 0x0200,
        LButtonDown = 0x0201,
        LButtonUp = 0x0202,
        RButtonDown = 0x0204,
        RButtonUp = 0x0205,
        MouseWheel = 0x020A,
        MouseHWheel = 0x020E
    }
}
