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
            SolidBrush solidBrush = new SolidBrush(Color.Red);
            SolidBrush grayBrush = new SolidBrush(Color.Gray);
            SolidBrush bkgBrush = new SolidBrush(Color.Pink);
            Rectangle rectangle = new Rectangle(0, 0, this.ClientSize.Width - 1, this.ClientSize.Height - 1);
            e.Graphics.FillRectangle(bkgBrush, rectangle);
            e.Graphics.DrawString(
                String.Format("Unknown component: {0}", this.TypeName),
                font,
                solidBrush,
                0.0f, 0.0f);
            Pen pen = new Pen(grayBrush);
            e.Graphics.DrawRectangle(pen, rectangle);
            pen.Dispose();
            bkgBrush.Dispose();
            grayBrush.Dispose();
            solidBrush.Dispose();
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
