using System.Windows;
using System.Threading;
using System.Windows.Markup;
using System.Globalization;

namespace StyleButtons {
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>

    public partial class App : System.Windows.Application {
        public App() {
            // Copies the regional format culture onto the UI culture of the startup thread,
            // so resource lookups follow the user's regional setting; this runs before the
            // startup window is created.
            Thread.CurrentThread.CurrentUICulture = CultureInfo.CurrentCulture;
        }
    }
}
