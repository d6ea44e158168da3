/*
 * Startup code that makes the UI thread look up resources in the same culture it uses for
 * formatting.
 */
using System.Threading;
using System.Windows;

namespace BiDiArabic
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            // Set in the constructor, so this happens before any window is created.
            Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.CurrentCulture;
        }
    }
}
