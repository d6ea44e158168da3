/*
 * Main window code-behind that loads its XAML layout and has one click handler, which empties the
 * text box.
 */
using System.Windows;
using System.Windows.Controls;

namespace BiDiArabic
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

        void button_Click(object sender, RoutedEventArgs e)
        {
            // Sets an empty string, so the box is cleared, not left null.
            textBox.Text = "";
        }
    }
}
