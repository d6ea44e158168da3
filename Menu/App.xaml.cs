/*
 * Sets the startup thread's UI culture to its current culture when the application object is
 * constructed.
 */
using System.Threading;
using System.Globalization;

namespace Menu
{
    public partial class App : System.Windows.Application
    {
        public App()
        {
            // Resource lookups then use the same culture as number and date formatting.
            Thread.CurrentThread.CurrentUICulture = CultureInfo.CurrentCulture; 
            Thread.CurrentThread.CurrentCulture = CultureInfo.CurrentCulture;
        }
    }
}
