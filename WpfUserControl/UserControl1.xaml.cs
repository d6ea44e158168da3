/*
 * WPF user control whose constructor only loads its XAML-defined content.
 */
namespace WpfUserControl {
    
    
    /// <summary>
    /// UserControl1
    /// </summary>
    public partial class UserControl1 : System.Windows.Controls.UserControl {

        public UserControl1() {
            // Named XAML elements stay null until this call runs.
            InitializeComponent();
        }
    }
}
