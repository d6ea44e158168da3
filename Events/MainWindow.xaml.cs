/*
 * Main window whose constructor builds its markup-defined content; the remaining methods carry
 * event-handler signatures.
 */
namespace Events
{
    using System.Windows;
    using System.Windows.Controls;

    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            // Loads the markup and connects any handlers it names; fields declared in the markup
            // stay null until this runs.
            this.InitializeComponent();
        }

        private void Window_Loaded_1(object sender, RoutedEventArgs e)
        {
        }

        private void Window_GotFocus_1(object sender, RoutedEventArgs e)
        {
        }

        private void Grid_Loaded_1(object sender, RoutedEventArgs e)
        {
        }

        private void Button_IsVisibleChanged_1(object sender, DependencyPropertyChangedEventArgs e)
        {
        }
    }
}
