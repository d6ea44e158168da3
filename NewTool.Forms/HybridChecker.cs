/*
 * Hands the WPF content inside Windows Forms ElementHost controls to a WpfChecker, so forms mixing
 * both frameworks get checked.
 */
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using NewTool.WPF;

namespace NewTool.Forms
{
    public class HybridChecker : FormsChecker
    {
        protected override void ProcessControl(Control control)
        {
            if (control is ElementHost)
            {
                var host = (ElementHost)control;
                var form = GetForm(host);

                var wpfChecker = new WpfChecker(this);
                // Screenshot names take the hosting form's name: a form named MainForm gives the
                // prefix "MainForm_".
                wpfChecker.ScreenshotFilePrefix = form.Name + "_";
                wpfChecker.Process(host.Child);
            }
        }
    }
}
