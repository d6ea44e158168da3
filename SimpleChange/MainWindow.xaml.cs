/*
 * The window loads its XAML layout, and a mouse double-click anywhere on it opens language
 * selection.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SimpleChange
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The returned value is discarded, so nothing here reacts to the chosen language.
            _ = Meldevio.WPF.SelectLanguage.Select();
        }
    }
}
