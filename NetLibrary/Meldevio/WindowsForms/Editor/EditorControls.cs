/*
 * Supports an on-screen form editor with four pieces. Tracker draws grab handles on the edges and
 * corners of a client control and shows a matching resize cursor. ResxProperty and ResxComponent
 * form a tree of named components, each with its type, parent name, z-order and property list.
 * CaptureEvents is a message filter that swallows arrow-key presses and left-button mouse messages
 * and hands them to its events, resolving inner windows to their owning control. UnknownControl
 * stands in for a component whose type cannot be created, painting its type name on a pink box.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Resources;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Windows.Forms.ComponentModel;

namespace Meldevio.WindowsForms.Editor
{
  /// <summary>
  /// One handle per kind; the kind fixes both the anchor point on ClientControl and the cursor.
  /// </summary>
  internal class Tracker : Control
  {
    private Control control;
    private TrackerKind kind;

    public Tracker(TrackerKind kind)
    {
      this.kind = kind;
      // Sized from the same bitmap OnPaint draws, so the control is exactly the image.
      Width = NetLibrary.TrackerResources.Tracker.Width;
      Height = NetLibrary.TrackerResources.Tracker.Height;
      ApplyCursor();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      e.Graphics.DrawImage(NetLibrary.TrackerResources.Tracker, 0, 0);
    }

    public bool HitTest(int x, int y)
    {
      // Works in parent coordinates and is inclusive at both ends; for Left=10 and Width=7 it
      // accepts x from 10 through 17, one pixel wider than the control.
      return Left <= x && x <= Left + Width && Top <= y && y <= Top + Height;
    }

    private void Locate(int x, int y)
    {
      // Centres the handle on (x, y); for a 7x7 handle, Locate(50, 20) gives Location (47, 17),
      // because 7/2 is 3 in integer division.
      Location = new Point(x - Width / 2, y - Height / 2);
    }

    private void ApplyCursor()
    {
      Cursor = TrackerCursor(kind);
    }

    private Cursor TrackerCursor(TrackerKind kind)
    {
      switch (kind)
      {
        case TrackerKind.Left:
          return Cursors.SizeWE;
        case TrackerKind.Top:
          return Cursors.SizeNS;
        case TrackerKind.LeftTop:
          return Cursors.SizeNWSE;
        case TrackerKind.RightTop:
          return Cursors.SizeNESW;
        case TrackerKind.Right:
          return Cursors.SizeWE;
        case TrackerKind.RightBottom:
          return Cursors.SizeNWSE;
        case TrackerKind.Bottom:
          return Cursors.SizeNS;
        case TrackerKind.LeftBottom:
          return Cursors.SizeNESW;
      }

      // Any kind not listed above falls back to the default arrow.
      return Cursors.Default;
    }

    //Updates the tracker position according to the location of the control
    public void UpdatePosition()
    {
      // Requires ClientControl, its parent and this tracker's parent to be set. Going through
      // screen coordinates lets the tracker sit in a different container from the control it
      // follows.
      Point point = control.Parent.PointToScreen(control.Location);

      point = Parent.PointToClient(point);

      switch (kind)
      {
        // Each case picks a corner or an edge midpoint using integer halves; a control at (100,
        // 40) sized 80x30 puts the Right handle centre at (180, 55).
        case TrackerKind.Left:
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
          Locate(point.X + control.Width, point.Y + control.Height / 2);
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
      }
    }

    [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
    public Control ClientControl
    {
      get { return control; }
      set { control = value; }
    }

    public TrackerKind Kind
    {
      get { return kind; }
    }

  }

  class ResxProperty
  {
    internal string name;
    internal object value;

    public ResxProperty(string name, object value)
    {
      this.name = name;
      this.value = value;
    }

  }

  //It represents a control.
  class ResxComponent
  {
    /// <summary>
    /// Child components nest here, giving the tree that mirrors parent and child controls.
    /// </summary>
    internal List<ResxProperty> properties = new List<ResxProperty>();
    internal List<ResxComponent> components = new List<ResxComponent>();

    internal string type;
    internal string name;
    internal string parentName;
    internal bool processed;
    internal int zOrder;

    public void Add(ResxProperty value)
    {
      properties.Add(value);
    }

    public void Add(ResxComponent value)
    {
      components.Add(value);
    }

  }

  /// <summary>
  /// Once registered as an application message filter, returning true from PreFilterMessage
  /// consumes the message so the target window never receives it.
  /// </summary>
  class CaptureEvents : IMessageFilter
  {
    public const int WM_LBUTTONDOWN = 0x0201;
    public const int WM_LBUTTONUP = 0x0202;
    public const int WM_MOUSEMOVE = 0x0200;
    public const int WM_KEYDOWN = 0x0100;
    public const int MK_LBUTTON = 0x0001; /* The left mouse button is down.*/
    public const int VK_LEFT = 0x25;     // Arrow keys
    public const int VK_UP = 0x26;
    public const int VK_RIGHT = 0x27;
    public const int VK_DOWN = 0x28;

    [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, ExactSpelling = true)]
    public static extern IntPtr GetParent(IntPtr hWnd);

    public delegate void MouseEvent(Message message, Control control);

    public delegate void KeyEvent(Message message, int vKey);

    public event MouseEvent MouseMessageReceived;

    public event KeyEvent KeyMessageReceived;

    private bool IsMouseMessage(int message)
    {
      return ((message == WM_LBUTTONDOWN) || (message == WM_LBUTTONUP) || (message == WM_MOUSEMOVE));
    }

    private bool IsKeyMessage(int message)
    {
      return (message == WM_KEYDOWN);
    }

    private bool IsCombinedType(Control ctrl)
    {
      return ((ctrl.GetType().Name == "UpDownEdit") || (ctrl.GetType().Name == "UpDownButtons"));
    }

    public bool PreFilterMessage(ref Message msg)
    {
      if (IsKeyMessage(msg.Msg))
      {
        int keyCode = (int)msg.WParam;

        // Only arrow-key presses are consumed; every other key passes through untouched.
        if (keyCode == VK_LEFT || keyCode == VK_UP || keyCode == VK_RIGHT || keyCode == VK_DOWN)
        {
          KeyMessageReceived?.Invoke(msg, keyCode);
          return true;
        }
      }

      else if (IsMouseMessage(msg.Msg))
      {
        Control ctrl = Control.FromHandle(msg.HWnd);

        // A handle with no WinForms control, or an inner part of an up-down control matched by
        // type name, is resolved to its parent window, so the event names the whole control.
        if (ctrl == null || IsCombinedType(ctrl))
        {
          IntPtr hwnd = GetParent(msg.HWnd);
          ctrl = Control.FromHandle(hwnd);
        }

        // A mouse message is consumed only when a listener exists and the resolved control has a
        // parent; top-level forms and unresolved handles pass through.
        if (MouseMessageReceived != null && ctrl != null && ctrl.Parent != null)
        {
          MouseMessageReceived(msg, ctrl);
          return true;
        }

      }

      return false;
    }

  }

  //Placeholder control drawn for a component of an unknown type
  class UnknownControl : Control
  {
    private string typeName;

    public UnknownControl(string typeName)
    {
      this.typeName = typeName;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      // Creates and disposes every GDI object on each paint.
      Font font = new Font("Arial", 8);

      SolidBrush sbText = new SolidBrush(System.Drawing.Color.Red);
      SolidBrush sbBorder = new SolidBrush(System.Drawing.Color.Gray);
      SolidBrush sbBackground = new SolidBrush(System.Drawing.Color.Pink);

      // Shrinks the rectangle by one so the border is drawn inside the client area; a 100x40
      // control gets its border along 0-99 and 0-39.
      Rectangle rectangle = new Rectangle(0, 0, ClientSize.Width - 1, ClientSize.Height - 1);

      e.Graphics.FillRectangle(sbBackground, rectangle);
      e.Graphics.DrawString(String.Format("Unknown component: {0}", TypeName), font, sbText, 0, 0);
      Pen pen = new Pen(sbBorder);
      e.Graphics.DrawRectangle(pen, rectangle);

      pen.Dispose();
      sbBackground.Dispose();
      sbBorder.Dispose();
      sbText.Dispose();
      font.Dispose();
    }

    [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
    public string TypeName
    {
      get { return typeName; }
      set { typeName = value; }
    }

  }

}
