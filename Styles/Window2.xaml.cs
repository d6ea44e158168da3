using System.Windows;
using System.Windows.Controls;

namespace Styles
{
    /// <summary>
    /// Interaction logic for Window2.xaml
    /// </summary>
    public partial class Window2 : Window
    {
        public Window2()
        {
            InitializeComponent();
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // Each click creates a new, separate window, so repeated clicks open several copies.
            // Show is modeless, so this window stays usable while the new one is open.
            new Window1().Show();
        }
    }
}
