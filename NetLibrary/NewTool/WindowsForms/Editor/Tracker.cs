/*
 * Provides a small control, sized to the tracker image, that acts as one of eight resize handles
 * around a client control. The handle's kind picks its resize cursor and decides where
 * UpdatePosition centres it: on an edge midpoint or a corner of the client control. HitTest checks
 * a point against the handle's bounds, and BeginDrag records the grab offset. ClientControl must
 * be set, and both controls parented, before UpdatePosition is called.
 */
using System.Windows.Forms;
using System.Drawing;
using NetLibrary;

namespace NewTool.WindowsForms.Editor
{
    enum TrackerKind
    {
        Left, LeftTop, Top, RightTop, Right, RightBottom, Bottom, LeftBottom
    };

    class Tracker : System.Windows.Forms.Control
    {
        public Tracker(TrackerKind kind)
        {
            this.kind = kind;
            this.Width = TrackerResources.Tracker.Width;
            this.Height = TrackerResources.Tracker.Height;
            ApplyCursor();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.DrawImage(TrackerResources.Tracker, 0, 0);
        }

        public bool HitTest(int x, int y)
        {            
            // x and y are in the parent's coordinates, like Left and Top; both edges are
            // inclusive, so a tracker 8 wide at Left 10 matches x from 10 to 18.
            if (this.Left <= x && x <= this.Left + this.Width &&
                this.Top <= y && y <= this.Top + this.Height)
            {
                return true;
            }
            return false;
        }
        
        void Locate(int x, int y)
        {
            // Centres the tracker on (x, y); with an 8 by 8 image, (100, 50) puts its top-left
            // corner at (96, 46).
            this.Location = new Point(x - this.Width / 2, y - this.Height / 2);
        }

        void ApplyCursor()
        {
            this.Cursor = TrackerCursor(this.kind);            
        }
        
        Cursor TrackerCursor(TrackerKind kind)
        {            
            // Opposite handles share a cursor because each pair resizes along the same axis or
            // diagonal.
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

                default:
                    return Cursors.Default;
            }
        }

        public void UpdatePosition()
        {
            // The client's Location is relative to its own parent, so it is mapped through screen
            // coordinates into the tracker's parent, which may be a different control.
            Point point = control.Parent.PointToScreen(control.Location);
            point = this.Parent.PointToClient(point);
            switch (kind)
            {
                case TrackerKind.Left:
                    // For example, a client at (20, 30) with height 40 puts the Left handle's
                    // centre at (20, 50).
                    Locate(point.X, point.Y + control.Height / 2);
                    break;

                case TrackerKind.LeftTop:
                    Locate(point.X, point.Y);
                    break;

                case TrackerKind.Top:
                    Locate(point.X + control.Width / 2, point.Y);
                    break;

                case TrackerKind.RightTop:
                    Locate(point.X + control.Width, point.Y);
                    break;

                case TrackerKind.Right:
                    Locate(point.X + control.Width,
                           point.Y + control.Height / 2);
                    break;

                case TrackerKind.RightBottom:
                    Locate(point.X + control.Width, point.Y + control.Height);
                    break;

                case TrackerKind.Bottom:
                    Locate(point.X + control.Width / 2, point.Y + control.Height);
                    break;

                case TrackerKind.LeftBottom:
                    Locate(point.X, point.Y + control.Height);
                    break;

                default:
                    break;
            }
        }

        public void BeginDrag(int x, int y)
        {
            drag = true;
            // Stores where inside the tracker the grab happened, using the same parent coordinates
            // as HitTest.
            dragOffset.X = x - this.Left;
            dragOffset.Y = y - this.Top;
        }

        public void EndDrag(int x, int y)
        {
            drag = false;
        }

        public Control ClientControl
        {
            get { return control; }
            set { control = value; }
        }

        Control control;
        bool drag = false;
        Point dragOffset = new Point();
        TrackerKind kind;
    }
}
