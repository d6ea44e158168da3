/*
 * A COM-visible automation class owns one WpfEditorControl form and forwards every member to it.
 * Position and size go straight to that form, setting XamlData builds and shows the UI, and Error
 * reports the last load failure. A host embeds the form either by taking its window handle or by
 * calling SetParentHandle with a native parent window.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Reflection;

namespace NetLibrary
{
    [GuidAttribute("06EDB8F7-D7E8-452D-9FF0-E703630D4B11")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class WpfEditor
    {
        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        /// <summary>
        /// The only form any member forwards to; it is created in the constructor and never
        /// replaced.
        /// </summary>
        WpfEditorControl editor;

        public WpfEditor()
        {
            // The form starts at 300 by 300 until a XAML Window root with an explicit size
            // overrides it.
            editor = new WpfEditorControl();
            editor.Width = 300;
            editor.Height = 300;
        }

        // Returns true if the form style is a window = 4
        public bool IsWindow()
        {
            // The control form sets its border style to None on creation, so this is false unless
            // a caller sets Sizable through Form.
            return editor.Form.FormBorderStyle == FormBorderStyle.Sizable;
        }

        public System.Windows.Forms.Control GetContainer()
        {
            return editor;
        }

        public IntPtr GetContainerHandle()
        {
            // Reading Handle creates the form's native window if it does not exist yet.
            return editor.Handle;
        }

        public void SetParentHandle(IntPtr handle)
        {
            // The form is not top-level, so it can become the native window's child; the
            // previous-parent result is ignored.
            SetParent(editor.Handle, handle);
        }

        public void LoadAssembly(string fileName)
        {
            // The returned Assembly is not kept; the call only loads it into the process, and it
            // throws if the file cannot be loaded.
            Assembly.LoadFrom(fileName);
        }

        public string XamlData
        {
            set
            {
                // Setting the value parses and shows the XAML at once; read Error afterwards to
                // see whether it failed.
                editor.XamlData = value;
            }
        }

        public int Left
        {
            get
            {
                return editor.Left;
            }
            set
            {
                editor.Left = value;
            }
        }

        public int Top
        {
            get
            {
                return editor.Top;
            }
            set
            {
                editor.Top = value;
            }
        }

        public int ContainerWidth
        {
            get
            {
                return editor.Width;
            }
            set
            {
                // This sizes the host form, not the XAML content; an ElementHost follows it by
                // docking, but a reparented Window does not.
                editor.Width = value;
            }
        }

        public int ContainerHeight
        {
            get
            {
                return editor.Height;
            }
            set
            {
                editor.Height = value;
            }
        }

        public string Error
        {
            get
            {
                return editor.Error;
            }
        }

        public System.Windows.Forms.Form Form
        {
            get
            {
                return editor.Form;
            }
        }
    }
}
