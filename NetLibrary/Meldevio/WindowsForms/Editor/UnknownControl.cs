/*
 * A placeholder control that paints a pink box with a gray border and the red text "Unknown
 * component:" followed by TypeName. All the drawing objects are created and disposed on every
 * paint.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Meldevio.WindowsForms.Editor
{
    class UnknownControl : Control
    {
        private String typeName;

        public UnknownControl(string typeName)
        {
            this.typeName = typeName;
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            Font font = new Font("Arial", 8);
            SolidBrush textBrush = new SolidBrush(Color.Red);

            SolidBrush borderBrush = new SolidBrush(Color.Gray);
            SolidBrush fillBrush = new SolidBrush(Color.Pink);

            // Width and height are one less because DrawRectangle covers one pixel more than the
            // size given. This keeps the right and bottom border lines inside the client area.
            Rectangle rect = new Rectangle(0, 0, this.ClientSize.Width - 1, this.ClientSize.Height - 1);

            e.Graphics.FillRectangle(fillBrush, rect);
            e.Graphics.DrawString(String.Format("Unknown component: {0}", this.TypeName), font, textBrush, 0, 0);
            Pen pen = new Pen(borderBrush);
            e.Graphics.DrawRectangle(pen, rect);

            pen.Dispose();
            fillBrush.Dispose();
            borderBrush.Dispose();
            textBrush.Dispose();
            font.Dispose();
        }
        public string TypeName
        {
            get
            {
                return typeName;
            }
            set
            {
                typeName = value;
            }
        }
    }
}
