/*
 * A small handle control drawn from a resource image, placed at an edge or corner of an edited
 * control, with a resize cursor that matches its TrackerKind. Once ClientControl is set and both
 * the tracker and that control have parents, UpdatePosition centres the handle on the matching
 * corner or edge midpoint. HitTest checks a point against the handle's bounds in its parent's
 * coordinates.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Meldevio.WindowsForms.Editor
{
    class Tracker : Control
    {
        private Control control;
        private TrackerKind kind;

        public Tracker(TrackerKind kind)
        {
            this.kind = kind;
            this.Width = NetLibrary.TrackerResources.Tracker.Width;
            this.Height = NetLibrary.TrackerResources.Tracker.Height;

            ApplyCursor();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.DrawImage(NetLibrary.TrackerResources.Tracker, 0, 0);
        }
        /// <summary>
        /// Both edges count as inside, so a handle 10 wide at Left 20 accepts x from 20 through 30.
        /// </summary>
        public bool HitTest(int x, int y)
        {
            if (x >= this.Left && x <= this.Left + this.Width
                    && y >= this.Top && y <= this.Top + this.Height)
                return true;
            return false;
        }

        private void Locate(int x, int y)
        {
            // Centres the handle on the given point: an 8 by 8 handle at (100, 50) gets Location
            // (96, 46).
            this.Location = new Point(x - this.Width / 2, y - this.Height / 2);
        }
        private void ApplyCursor()
        {
            Cursor = this.TrackerCursor(kind);
        }

        private Cursor TrackerCursor(TrackerKind kind)
        {
            switch (kind)
            {
                case TrackerKind.Left:
                case TrackerKind.Right:
                    return Cursors.SizeWE;
                case TrackerKind.Top:
                case TrackerKind.Bottom:
                    return Cursors.SizeNS;
                case TrackerKind.LeftTop:
                case TrackerKind.RightBottom:
                    return Cursors.SizeNWSE;
                case TrackerKind.RightTop:
                case TrackerKind.LeftBottom:
                    return Cursors.SizeNESW;
            }
            return Cursors.Default;
        }
        public void UpdatePosition()
        {
            // The client's location is relative to its own parent, so it goes through screen
            // coordinates into the tracker's parent, which may be a different control. This throws
            // if ClientControl or either parent is null.
            Point pt = control.Parent.PointToScreen(control.Location);
            pt = this.Parent.PointToClient(pt);

            switch (this.kind)
            {
                case TrackerKind.Left:
                    // Midpoints use integer division: a control 75 high at y 40 puts the Left
                    // handle at y 40 + 37 = 77.
                    Locate(pt.X, pt.Y + control.Height / 2);
                    break;
                case TrackerKind.LeftTop:
                    Locate(pt.X, pt.Y);
                    break;
                case TrackerKind.Top:
                    Locate(pt.X + control.Width / 2, pt.Y);
                    break;
                case TrackerKind.RightTop:
                    Locate(pt.X + control.Width, pt.Y);
                    break;
                case TrackerKind.Right:
                    Locate(pt.X + control.Width, pt.Y + control.Height / 2);
                    break;
                case TrackerKind.RightBottom:
                    Locate(pt.X + control.Width, pt.Y + control.Height);
                    break;
                case TrackerKind.Bottom:
                    Locate(pt.X + control.Width / 2, pt.Y + control.Height);
                    break;
                case TrackerKind.LeftBottom:
                    Locate(pt.X, pt.Y + control.Height);
                    break;
            }
        }

        public Control ClientControl
        {
            get
            {
                return this.control;
            }
            set
            {
                control = value;
            }
        }

        public TrackerKind Kind
        {
            get
            {
                return this.kind;
            }
        }
    }
}
