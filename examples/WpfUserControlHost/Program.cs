/*
 * Hosts UserControl1 as the content of a new window that sizes itself to fit the control.
 */
using System;
using System.Windows;
using WpfUserControl;

namespace WpfUserControlHost
{
    /// <summary>
    /// Shows UserControl1 in a window.
    /// </summary>
    class Program
    {
        [STAThread]
        static void Main()
        {
            new Application().Run(new Window { Title = "UserControl1", Content = new UserControl1(), SizeToContent = SizeToContent.WidthAndHeight });
        }
    }
}
