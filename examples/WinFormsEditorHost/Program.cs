/*
 * Reads a form's resource file, copies its bytes into unmanaged memory so the editor can load them
 * as .resx or .resources by file extension, then shows the editor inside a window and prints its
 * select, move and resize events.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using NetLibrary;

namespace WinFormsEditorHost
{
    /// <summary>
    /// The native host's part: a window that holds the editor, hands it a form's .resx or
    /// .resources data in unmanaged memory, and prints the editor's events.
    /// </summary>
    class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("WinFormsEditorHost formfile.resx|formfile.resources");
                return 1;
            }
            var window = new Form { Text = "WinFormsEditorHost", Width = 640, Height = 480 };
            var editor = new WinFormsEditor();
            editor.Select += name => Console.WriteLine("Select " + name);
            editor.Move += (name, x, y) => Console.WriteLine("Move " + name + " " + x + ", " + y);
            editor.Resize += (name, width, height) => Console.WriteLine("Resize " + name + " " + width + ", " + height);
            // The value from GetContainer is treated as a window handle and turned into a control
            // that the form can hold.
            window.Controls.Add(Control.FromHandle(editor.GetContainer()));

            byte[] data = File.ReadAllBytes(args[0]);
            IntPtr memory = Marshal.AllocHGlobal(data.Length);
            bool loaded;
            try
            {
                Marshal.Copy(data, 0, memory, data.Length);
                // The comparison ignores case, so .RESX also loads as XML resources; every other
                // extension goes to LoadResources.
                if (string.Compare(Path.GetExtension(args[0]), ".resx", true) == 0)
                    loaded = editor.LoadResx(memory.ToInt64(), data.Length);
                else
                    loaded = editor.LoadResources(memory.ToInt64(), data.Length);
            }
            finally
            {
                // The memory is freed right after the load call, whether it succeeded or threw.
                Marshal.FreeHGlobal(memory);
            }
            if (!loaded)
            {
                Console.WriteLine(editor.Error);
                return 1;
            }
            Application.Run(window);
            return 0;
        }
    }
}
