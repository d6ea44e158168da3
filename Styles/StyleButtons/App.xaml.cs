/*
 * At application startup, makes the main thread's interface language match its regional formatting
 * culture.
 */
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace StyleButtons
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            // Resource lookups by the UI culture then pick strings for the same culture that
            // formats numbers and dates.
            Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CurrentCulture;
        }
    }
}
