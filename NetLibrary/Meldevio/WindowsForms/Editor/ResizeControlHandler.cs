using System.Windows.Forms;

namespace Meldevio.WindowsForms.Editor {
    /// <summary>
    /// Raised after a control's bounds change so that listeners can read its new Size.
    /// </summary>
    public delegate void ResizeControlHandler(Control control);
}
