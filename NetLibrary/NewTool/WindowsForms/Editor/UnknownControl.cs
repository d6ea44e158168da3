/*
 * Paints a pink box with a gray border and red text naming the type string it holds. Setting
 * TypeName changes that string, and the next paint shows it.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace NewTool.WindowsForms.Editor
{
    class UnknownControl : System.Windows.Forms.Control
    {
        public UnknownControl(string typeName)
        {
            this.typeName = typeName;
        }
        
        protected override void OnPaint(PaintEventArgs e)
        {
            Font font = new Font("Arial", 8.0f);
            SolidBrush textBrush = new SolidBrush(Color.Red);
            SolidBrush borderBrush = new SolidBrush(Color.Gray);
            SolidBrush fillBrush = new SolidBrush(Color.Pink);
            // One pixel less each way because DrawRectangle covers width plus one, e.g. a 100x40
            // client area gives a 99x39 rectangle ending on pixel 99.
            Rectangle rectangle = new Rectangle(0, 0, this.ClientSize.Width - 1, this.ClientSize.Height - 1);
            e.Graphics.FillRectangle(fillBrush, rectangle);
            e.Graphics.DrawString(
                String.Format("Unknown component: {0}", this.TypeName),
                font,
                textBrush,
                0.0f, 0.0f);
            Pen pen = new Pen(borderBrush);
            e.Graphics.DrawRectangle(pen, rectangle);
            // Every paint creates the pen, brushes and font, so each is disposed here.
            pen.Dispose();
            fillBrush.Dispose();
            borderBrush.Dispose();
            textBrush.Dispose();
            font.Dispose();
        }
        
        public string TypeName
        {
            get { return typeName; }
            set { typeName = value; }
        }

        string typeName = "?";
    }
}
