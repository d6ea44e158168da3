using System.Windows;

namespace SimpleChange
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            // Runs in the constructor so the initial language is set before StartupUri creates the
            // main window.
            Meldevio.Language.SetInitial(null);
        }
    }
}
