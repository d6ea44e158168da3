using System.Windows;
using System.Windows.Controls;

namespace StyleButtons {
    /// <summary>
    /// Demonstrates how to create custom Button styles using XAML
    /// </summary>
    public partial class Window2 : Window {
        public Window2() {
            this.InitializeComponent();
        }
        
        
        /// <summary>
        /// Each click creates and shows a new, separate Window1 without an owner, so repeated
        /// clicks open several copies.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e) {
            new Window1().Show();
        }
    }
}
