/*
 * Runs WinFormsEditor in a real window, with mouse and key input played through PlayMouse and
 * PlayKey. Load copies form data into unmanaged memory and passes its address, as the native host
 * does. The editor's Select, Move and Resize events are recorded as strings, so each test can
 * check their order and values. Positions are checked against the 8-pixel grid: offsets snap when
 * moving and tracker edges snap when resizing, except with Ctrl held.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Resources;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Xunit;

namespace NetLibrary.Tests
{
    /// <summary>
    /// WinFormsEditor in a shown window, as the native host places it, with the mouse and keys
    /// played through the user32 stand-in (stubs/user32).
    /// </summary>
    public class WinFormsEditorTests : IDisposable
    {
        private const int WM_MOUSEMOVE = 0x0200, WM_LBUTTONDOWN = 0x0201, WM_LBUTTONUP = 0x0202, VK_CONTROL = 0x11;
        /// <summary>
        /// Appended to the type names in "&gt;&gt;name.Type" entries, so the editor resolves the
        /// types from the framework assembly.
        /// </summary>
        private const string FormsAssembly = ", System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089";
        // By full path, so that it does not depend on the current directory.
        private static readonly string SampleForm = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SampleForm.resx");

        [DllImport("user32.dll")]
        private static extern void PlayMouse(int message, int x, int y, IntPtr hwnd);

        [DllImport("user32.dll")]
        private static extern void PlayKey(int virtualKey, int down);

        // Away from the screen's origin, so that screen and window points differ.
        private readonly Form window = new Form { Width = 640, Height = 480, StartPosition = FormStartPosition.Manual, Location = new Point(200, 100) };
        private readonly WinFormsEditor editor = new WinFormsEditor();
        /// <summary>
        /// The editor's own host control, found from its window handle; the loaded form is placed
        /// inside it.
        /// </summary>
        private readonly Control container;
        /// <summary>
        /// Events recorded as "Select name", "Move name x y" and "Resize name width height".
        /// </summary>
        private readonly List<string> events = new List<string>();

        public WinFormsEditorTests()
        {
            // An editor keeps its mouse hook until it is finalized: the editors of earlier tests
            // are finalized here, not while this test plays the mouse to the hooks.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            editor.Select += name => events.Add("Select " + name);
            editor.Move += (name, x, y) => events.Add("Move " + name + " " + x + " " + y);
            editor.Resize += (name, width, height) => events.Add("Resize " + name + " " + width + " " + height);
            // GetContainer returns a window handle, which Control.FromHandle turns back into the
            // control.
            container = Control.FromHandle(editor.GetContainer());
            window.Controls.Add(container);
            window.Show();
            // Lets the window be created and laid out before the test reads positions from it.
            Application.DoEvents();
        }

        public void Dispose()
        {
            // Releases Ctrl, which the drag test presses, so it is not held in the next test.
            PlayKey(VK_CONTROL, 0);
            window.Dispose();
        }

        private bool Load(byte[] data, bool resx)
        {
            // The editor receives an address and a length, not an array; the memory is freed when
            // the call returns, so the editor must have read it all by then.
            IntPtr memory = Marshal.AllocHGlobal(data.Length);
            try
            {
                Marshal.Copy(data, 0, memory, data.Length);
                bool loaded = resx ? editor.LoadResx(memory.ToInt64(), data.Length) : editor.LoadResources(memory.ToInt64(), data.Length);
                // Processes the messages from the load, so the new form is laid out before the
                // caller checks it.
                Application.DoEvents();
                return loaded;
            }
            finally
            {
                Marshal.FreeHGlobal(memory);
            }
        }

        private void LoadSampleForm()
        {
            // On failure the assertion shows the editor's error text.
            Assert.True(Load(File.ReadAllBytes(SampleForm), true), editor.Error);
        }

        private Control Find(string name)
        {
            // Searches nested controls too; Single fails when the name is missing or appears
            // twice.
            return container.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// Plays a mouse message at a point of the control, for the control's window.
        /// </summary>
        private void Mouse(int message, Control control, Point point)
        {
            // PlayMouse takes screen coordinates, so the point is converted from the control's
            // client area.
            Point screen = control.PointToScreen(point);
            PlayMouse(message, screen.X, screen.Y, control.Handle);
            // Lets the editor act on the message before the next one is played.
            Application.DoEvents();
        }

        private void Drag(Control control, Point from, Size offset)
        {
            Mouse(WM_LBUTTONDOWN, control, from);
            // The button goes up at the same point the mouse was moved to, so the offset is the
            // whole drag.
            Mouse(WM_MOUSEMOVE, control, from + offset);
            Mouse(WM_LBUTTONUP, control, from + offset);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void LoadingBuildsTheFormAndSelectsIt(bool resx)
        {
            string file = SampleForm;
            if (!resx)
            {
                // The same form compiled to .resources by NetLibrary's generate task.
                Assert.Equal(0, ProgramTests.Run(out _, out _, "generate", file));
                // generate writes its output beside the .resx with the .resources extension.
                file = Path.ChangeExtension(SampleForm, ".resources");
            }

            Assert.True(Load(File.ReadAllBytes(file), resx), editor.Error);

            // The loaded form is the only Form inside the container.
            Form host = container.Controls.OfType<Form>().Single();
            Assert.Equal("Sample", host.Text);
            Assert.Equal(new Size(274, 151), host.ClientSize);
            Control button = Find("button1");
            Assert.Same(host, button.Parent);
            Assert.Equal("OK", button.Text);
            Assert.Equal(new Point(187, 116), button.Location);
            Assert.Same(Find("groupBox1"), Find("checkBox1").Parent);
            // The top-level controls are in this order, the sample file's order; checkBox1 is
            // inside groupBox1.
            Assert.Equal(new[] { "button1", "groupBox1", "textBox1", "label1" }, host.Controls.Cast<Control>().Select(control => control.Name));
            // Loading selects the form itself, reported as HostControl, and raises no other event.
            Assert.Equal(new[] { "Select HostControl" }, events);
        }

        [Fact]
        public void HostSelectsControlsAndSetsTheirProperties()
        {
            LoadSampleForm();
            Control button = Find("button1");

            Assert.True(editor.SelectControl("button1"));
            // Selecting through the host raises the same Select event as a click.
            Assert.Equal("Select button1", events.Last());

            Assert.True(editor.SetStringProperty("button1.Text", "Peruuta"));
            Assert.True(editor.SetPointProperty("button1.Location", 100, 50));
            Assert.True(editor.SetBooleanProperty("button1.Enabled", false));
            Assert.Equal("Peruuta", button.Text);
            Assert.Equal(new Point(100, 50), button.Location);
            Assert.False(button.Enabled);

            // A colour component of 300 is outside 0 to 255, so the call fails and sets Error.
            Assert.False(editor.SetColorProperty("button1.BackColor", 300, 0, 0));
            Assert.NotEqual("", editor.Error);
            // A later successful call clears Error again.
            Assert.True(editor.SetStringProperty("button1.Text", "OK"));
            Assert.Equal("", editor.Error);
        }

        [Fact]
        public void SetCollectionFillsMenuItems()
        {
            var stream = new MemoryStream();
            using (var writer = new ResXResourceWriter(stream))
            {
                writer.AddResource(">>menuStrip1.Type", "System.Windows.Forms.MenuStrip" + FormsAssembly);
                // $this stands for the form; the menu items have no Parent entry, so they are
                // placed only by SetCollection.
                writer.AddResource(">>menuStrip1.Parent", "$this");
                writer.AddResource(">>fileToolStripMenuItem.Type", "System.Windows.Forms.ToolStripMenuItem" + FormsAssembly);
                writer.AddResource("fileToolStripMenuItem.Text", "File");
                writer.AddResource(">>editToolStripMenuItem.Type", "System.Windows.Forms.ToolStripMenuItem" + FormsAssembly);
                writer.AddResource("editToolStripMenuItem.Text", "Edit");
                writer.AddResource(">>$this.Type", "System.Windows.Forms.Form" + FormsAssembly);
            }
            Assert.True(Load(stream.ToArray(), true), editor.Error);

            // The items are given by name, separated by semicolons, and added through the
            // collection's AddRange in that order.
            Assert.True(editor.SetCollection("menuStrip1", "Items", "AddRange", "", "fileToolStripMenuItem;editToolStripMenuItem"));

            var menu = (MenuStrip)Find("menuStrip1");
            Assert.Equal(new[] { "File", "Edit" }, menu.Items.Cast<ToolStripItem>().Select(item => item.Text));

            // A second form with the same names gets its own items.
            string second = System.Text.Encoding.UTF8.GetString(stream.ToArray()).Replace(">File<", ">Tiedosto<");
            Assert.True(Load(System.Text.Encoding.UTF8.GetBytes(second), true), editor.Error);
            Assert.True(editor.SetCollection("menuStrip1", "Items", "AddRange", "", "fileToolStripMenuItem"));
            // Only the new form's item appears, with its new text, so the same names do not reach
            // the earlier form's components.
            Assert.Equal(new[] { "Tiedosto" }, ((MenuStrip)Find("menuStrip1")).Items.Cast<ToolStripItem>().Select(item => item.Text));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ToolStripOnTheFormStaysThereWithItsItems(bool withMenu)
        {
            var stream = new MemoryStream();
            using (var writer = new ResXResourceWriter(stream))
            {
                if (withMenu)
                {
                    writer.AddResource(">>menuStrip1.Type", "System.Windows.Forms.MenuStrip" + FormsAssembly);
                    writer.AddResource(">>menuStrip1.Parent", "$this");
                }
                writer.AddResource(">>toolStrip1.Type", "System.Windows.Forms.ToolStrip" + FormsAssembly);
                writer.AddResource(">>toolStrip1.Parent", "$this");
                writer.AddResource(">>saveToolStripButton.Type", "System.Windows.Forms.ToolStripButton" + FormsAssembly);
                writer.AddResource("saveToolStripButton.Text", "Save");
                // A resource without a dot belongs to no component.
                writer.AddResource("Title", "Tools");
                writer.AddResource(">>$this.Type", "System.Windows.Forms.Form" + FormsAssembly);
            }
            Assert.True(Load(stream.ToArray(), true), editor.Error);

            // The form has no Text resource here, and Title has no dot, so neither is set on any
            // control.
            var toolStrip = (ToolStrip)Find("toolStrip1");
            // The tool strip stays a child of the form whether or not a menu strip is there as
            // well.
            Assert.Same(container.Controls.OfType<Form>().Single(), toolStrip.Parent);
            Assert.True(editor.SetCollection("toolStrip1", "Items", "AddRange", "", "saveToolStripButton"));
            Assert.Equal(new[] { "Save" }, toolStrip.Items.Cast<ToolStripItem>().Select(item => item.Text));
        }

        [Fact]
        public void DraggingSelectsAndMovesOnTheGrid()
        {
            LoadSampleForm();
            Control button = Find("button1");

            // 13 and 6 pixels snap to the 8-pixel grid as 16 and 8.
            Drag(button, new Point(10, 10), new Size(13, 6));
            // The offset is snapped, not the position: 187 + 16 = 203 and 116 + 8 = 124, though
            // neither result is on the grid.
            Assert.Equal(new[] { "Select HostControl", "Select button1", "Move button1 203 124" }, events);
            Assert.Equal(new Point(203, 124), button.Location);

            // With Ctrl held the offset is taken as it is.
            PlayKey(VK_CONTROL, 1);
            Drag(button, new Point(10, 10), new Size(3, 5));
            // Ctrl skips the snapping: 203 + 3 = 206 and 124 + 5 = 129.
            Assert.Equal("Move button1 206 129", events.Last());

            // A message for a window that is no control finds the control under its screen point.
            Point screen = Find("label1").PointToScreen(new Point(2, 2));
            // IntPtr.Zero is the "no control" window of the comment above; the editor finds label1
            // from the screen point alone.
            PlayMouse(WM_LBUTTONDOWN, screen.X, screen.Y, IntPtr.Zero);
            PlayMouse(WM_LBUTTONUP, screen.X, screen.Y, IntPtr.Zero);
            Assert.Equal("Select label1", events.Last());
        }

        [Fact]
        public void LoadingAgainReplacesTheMouseHook()
        {
            LoadSampleForm();
            LoadSampleForm();

            Drag(Find("button1"), new Point(10, 10), new Size(8, 0));
            // One Select HostControl for each load, then a single Move, so the first load's hook
            // no longer handles the mouse. The 8-pixel drag moves 187 to 195.
            Assert.Equal(new[] { "Select HostControl", "Select HostControl", "Select button1", "Move button1 195 116" }, events);
        }

        [Fact]
        public void LockedEditorSelectsButDoesNotMove()
        {
            LoadSampleForm();
            editor.Locked = true;
            Control label = Find("label1");

            Drag(label, new Point(5, 5), new Size(16, 16));

            // The click still selects label1, but no Move is raised and the label keeps its place.
            Assert.Equal(new[] { "Select HostControl", "Select label1" }, events);
            Assert.Equal(new Point(12, 15), label.Location);
        }

        [Fact]
        public void DraggingATrackerResizesTheSelectedControl()
        {
            LoadSampleForm();
            Control button = Find("button1");
            Mouse(WM_LBUTTONDOWN, button, new Point(10, 10));
            // A click first selects the button, so its trackers are shown.
            Mouse(WM_LBUTTONUP, button, new Point(10, 10));

            // The tracker at the bottom right corner, dragged by 20, 10: the corner at 262, 139
            // goes to 282, 149, which snaps to 280, 152.
            Point corner = container.PointToClient(button.PointToScreen(new Point(button.Width, button.Height)));
            // The tracker at the corner is a child of the container, not of the button.
            Control tracker = container.GetChildAtPoint(corner);
            Assert.Equal("Tracker", tracker.GetType().Name);
            // The second drag reuses this center, so both trackers are taken to be the same size.
            Point center = new Point(tracker.Width / 2, tracker.Height / 2);
            Mouse(WM_LBUTTONDOWN, tracker, center);
            Mouse(WM_MOUSEMOVE, tracker, center + new Size(20, 10));
            Mouse(WM_LBUTTONUP, tracker, center + new Size(20, 10));

            Assert.Equal("Resize button1 93 36", events.Last());
            // 280 − 187 = 93 and 152 − 116 = 36; the location is unchanged.
            Assert.Equal(new Size(93, 36), button.Size);
            Assert.Equal(new Point(187, 116), button.Location);

            // Then the top left tracker, by -20, -10 from 187, 116 to 167, 106, which snaps to
            // 168, 104: the new size counts from the size that the first drag left.
            tracker = container.GetChildAtPoint(container.PointToClient(button.PointToScreen(Point.Empty)));
            Mouse(WM_LBUTTONDOWN, tracker, center);
            Mouse(WM_MOUSEMOVE, tracker, center - new Size(20, 10));
            Mouse(WM_LBUTTONUP, tracker, center - new Size(20, 10));

            // 280 − 168 = 112 and 152 − 104 = 48; the right and bottom edges stay at 280 and 152.
            Assert.Equal(new Rectangle(168, 104, 112, 48), button.Bounds);
        }
    }
}
