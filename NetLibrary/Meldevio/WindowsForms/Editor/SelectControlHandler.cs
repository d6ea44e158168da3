using System.Windows.Forms;

namespace Meldevio.WindowsForms.Editor {
    /// <summary>
    /// Receives the control that has just become selected in the editor.
    /// </summary>
    public delegate void SelectControlHandler(Control control);
}
