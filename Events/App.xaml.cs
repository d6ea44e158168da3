/*
 * Syncs the startup thread's culture settings when the application object is constructed.
 */
namespace Events
{
    using System.Globalization;
    using System.Threading;
    using System.Windows;

    public partial class App : Application
    {
        public App()
        {
            // The UI culture is copied from the formatting culture, so resource lookup uses the
            // same culture as number and date formatting.
            Thread.CurrentThread.CurrentUICulture = CultureInfo.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.CurrentCulture;
        }
    }
}
