using System.Windows;
using System.Windows.Controls;

namespace Styles
{
    /// <summary>
    /// Interaction logic for Window1.xaml
    /// </summary>
    public partial class Window1 : Window
    {
        public Window1()
        {
            // This builds the panel and buttons from Window1.xaml; the named fields are null until
            // it runs.
            InitializeComponent();
        }
    }
}
