using System.Windows;
using System.Windows.Controls;

namespace StyleButtons {
    /// <summary>
    /// Demonstrates how to create custom Button styles using XAML
    /// </summary>
    public partial class Window1 : Window {
        public Window1() {
            // Builds the five named buttons from the markup; the fields stay null until this runs.
            this.InitializeComponent();
        }
    }
}
