namespace Meldevio.Forms
{
    public class HybridChecker : FormsChecker
    {
        /// <summary>
        /// Only ElementHost controls are handled here; other controls get nothing from this
        /// override, and the base method is not called.
        /// </summary>
        protected override void ProcessControl(System.Windows.Forms.Control control)
        {
            if (control is System.Windows.Forms.Integration.ElementHost)
            {
                System.Windows.Forms.Integration.ElementHost elementHost = (System.Windows.Forms.Integration.ElementHost)control;
                System.Windows.Forms.Control form = this.GetForm(elementHost);

                // The hosted WPF tree goes to a WPF checker built from this checker, with
                // screenshot names prefixed by the form name, e.g. "MainForm_".
                Meldevio.WPF.WpfChecker wpfChecker = new WPF.WpfChecker(this);
                wpfChecker.ScreenshotFilePrefix = form.Name + "_";
                wpfChecker.Process(elementHost.Child);
            }
        }
    }
}
