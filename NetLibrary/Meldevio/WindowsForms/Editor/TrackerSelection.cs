/*
 * Eight edge and corner positions, ordered clockwise from Left with values 0 to 7, plus callbacks
 * that receive the affected control.
 */
using System.Windows.Forms;

namespace Meldevio.WindowsForms.Editor
{
    internal enum TrackerKind
    {
        Left, LeftTop, Top, RightTop, Right, RightBottom, Bottom, LeftBottom
    }

    public delegate void SelectControlHandler(Control control);
    public delegate void MoveControlHandler(Control control);
    public delegate void ResizeControlHandler(Control control);
}
