using System.Windows.Forms;

namespace Meldevio.WindowsForms.Editor {
    /// <summary>
    /// Raised after a control's position changes so that listeners can read its new Location.
    /// </summary>
    public delegate void MoveControlHandler(Control control);
}
