/*
 * XAML text is loaded into a borderless, non-top-level Windows Forms form that can be embedded in
 * another window. A Window root is shown, reparented into the form with SetParent, and hooked to
 * block moving, minimizing, maximizing and closing. Any other root goes into a docked ElementHost,
 * either directly or inside a Frame. Each load first clears the form and unhooks and closes the
 * previous Window. Failures are caught, stored in Error and shown as a red label, and the form is
 * shown in either case.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Xml;
using System.Windows.Markup;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Forms.Integration;
using System.Windows.Controls;

namespace NetLibrary
{
    internal class WpfEditorControl : System.Windows.Forms.Form
    {
        [DllImport("User32.dll")]
        static extern IntPtr SetParent(IntPtr hWnd, IntPtr hParent);

        /// <summary>
        /// Standard Win32 message, hit-test and system command ids that the hook below matches
        /// against.
        /// </summary>
        private const int WM_SYSCOMMAND = 0x0112;
        private const int WM_NCRBUTTONUP = 0x00A5;
        private const int WM_NCHITTEST = 0x0084;
        private const int WM_CLOSE = 0x0010;
        private const int HTCLIENT = 1;
        private const int SC_MINIMIZE = 0xF020;
        private const int SC_MAXIMIZE = 0xF030;
        private const int SC_MOVE = 0xF010;

        public WpfEditorControl()
        {
            // With TopLevel off, the form can be placed inside another window, and with no border
            // it shows only its content.
            TopLevel = false;
            FormBorderStyle = FormBorderStyle.None;
        }

        /// <summary>
        /// Hook on the reparented WPF window: swallows right-clicks on the non-client area, close
        /// requests and the maximize, minimize and move system commands, and answers every hit
        /// test with the client area, so the embedded window stays put and still gets the mouse.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_NCRBUTTONUP)
                handled = true;
            else if (msg == WM_NCHITTEST)
            {
                // Screen coordinates are packed into lParam as signed 16-bit halves, and the short
                // casts keep negative values; for example, 0xFFF60014 gives x 20 and y -10.
                int x = (short)lParam;
                int y = (short)(lParam.ToInt32() >> 16);
                PointToClient(new System.Drawing.Point(x, y));
                handled = true;
                // Answering HTCLIENT for every point makes Windows treat the whole window as
                // client area, so no caption drag or border sizing starts from it.
                return new IntPtr(HTCLIENT);
            }
            else if (msg == WM_SYSCOMMAND)
            {
                // The low four bits of a system command id are reserved for Windows, so they are
                // masked off before matching.
                switch (wParam.ToInt32() & 0xFFF0)
                {
                    case SC_MAXIMIZE: break; // Maximize
                    case SC_MINIMIZE: break; // Minimize
                    case SC_MOVE: break; // Move
                    default:
                        // Other system commands return without setting handled, so default
                        // processing still runs for them.
                        return IntPtr.Zero;
                }
                handled = true;
            }
            else if (msg == WM_CLOSE)
            {
                // Swallowing WM_CLOSE keeps close requests from destroying the embedded window.
                handled = true;
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// The root object of the last XAML load, kept so the next load can close it. After a
        /// failed load it still holds the previous root, which may be an already closed window.
        /// </summary>
        private Object loadedObject;

        public string XamlData
        {
            set
            {
                // Error is reset first, so a successful load leaves it empty.
                Error = "";

                StringReader stringReader = new StringReader(value);
                XmlTextReader xmlReader = new XmlTextReader(stringReader);
                // With DTDs prohibited, XAML that contains one throws inside the try below and
                // ends up in Error.
                xmlReader.DtdProcessing = DtdProcessing.Prohibit;

                try
                {
                    // Clear the old data
                    Controls.Clear();
                    if (loadedObject is System.Windows.Window)
                    {
                        Window window = loadedObject as Window;
                        // The hook marks WM_CLOSE as handled, so it comes off before Close. A window
                        // closed by an earlier load has no source left.
                        HwndSource.FromHwnd(new WindowInteropHelper(window).Handle)?.RemoveHook(WndProc);
                        window.Close();
                    }

                    // Load the new data
                    loadedObject = System.Windows.Markup.XamlReader.Load(xmlReader);

                    // Is the object a window
                    if (loadedObject is Window)
                    {
                        // A Window must be a root and cannot be an ElementHost child, so it is
                        // shown as its own window and then reparented into this form.
                        Window window = loadedObject as Window;
                        window.Left = 0;
                        window.Top = 0;

                        // Remember the old style
                        double width = window.Width;
                        double height = window.Height;
                        WindowStyle windowStyle = window.WindowStyle;

                        // Load the window
                        window.WindowStyle = System.Windows.WindowStyle.None;
                        window.Width = 0;
                        window.Height = 0;
                        // The window is shown with no chrome and zero size because its handle
                        // exists only after showing, and this keeps it from being drawn at full
                        // size as a separate top-level window.
                        window.Show();

                        // Get the window handle
                        WindowInteropHelper helper = new WindowInteropHelper(window);

                        // Parent the handle
                        SetParent(helper.Handle, Handle);

                        // Restore the size
                        window.Width = width;
                        window.Height = height;
                        // The saved size and style are restored after parenting; a Width or Height
                        // left unset in the XAML is NaN and is restored as NaN.
                        window.WindowStyle = windowStyle;

                        // Add hook to catch all windows messages
                        HwndSource source = HwndSource.FromHwnd(helper.Handle);
                        source.AddHook(WndProc);

                        // Is the window small enough to show?
                        if (!window.Width.Equals(double.NaN)) Width = (int)window.Width;
                        // Equals is used because NaN == NaN is false while NaN.Equals(NaN) is
                        // true. An explicit size is truncated to whole pixels, and NaN keeps the
                        // form's current size, such as the initial 300 by 300.
                        if (!window.Height.Equals(double.NaN)) Height = (int)window.Height;
                    }
                    else
                    {
                        // Create a wrapper
                        ElementHost host = new ElementHost();
                        // Fill docking makes the host follow the form's size, so ContainerWidth
                        // and ContainerHeight also resize the content.
                        host.Dock = DockStyle.Fill;
                        Controls.Add(host);

                        if (loadedObject is UIElement) host.Child = loadedObject as UIElement;
                        else
                        {
                            // A root that is not a UIElement becomes Frame content, with
                            // navigation UI, focus and border turned off so only the content
                            // shows.
                            Frame frame = new Frame();
                            frame.NavigationUIVisibility = System.Windows.Navigation.NavigationUIVisibility.Hidden;
                            frame.Focusable = false;
                            frame.BorderThickness = new System.Windows.Thickness(0);
                            frame.Content = loadedObject;
                            host.Child = frame;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The message is kept in Error and is also shown on the form, so the host sees
                    // the failure without reading Error.
                    Error = ex.Message;

                    System.Windows.Forms.Label label = new System.Windows.Forms.Label();
                    label.Text = String.Format("Cannot show the XAML UI: {0}", Error);
                    label.ForeColor = Color.Red;
                    label.Left = 0;
                    label.Top = 0;
                    // The label is sized to the client area once and is not docked, so later
                    // resizes of the form do not change it.
                    label.Width = ClientSize.Width;
                    label.Height = ClientSize.Height;
                    Controls.Add(label);
                }

                // Show the form
                Show();
            }
        }

        public System.Windows.Forms.Form Form
        {
            get
            {
                // The control is itself the form, so it returns itself.
                return this;
            }
        }

        public string Error { get; set; }
    }
}
