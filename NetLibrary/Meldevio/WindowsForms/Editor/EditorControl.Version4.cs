/*
 * Rebuilds a form from resource entries inside this control and lets the user select, drag and
 * resize its controls with grid snapping. LoadReader reads the entries in several passes, replaces
 * the host control, builds a parent tree under "$this", sorts it by z-order and creates it
 * parent-first through AddComponent and the reflection-based SetProperty overloads. Mouse input
 * reaches HandleCapturedMouseEvent and ProcessMouse, both subscribed in LoadReader; they share the
 * drag fields and either resize through a Tracker handle or select and drag the control under the
 * pointer, raising the move, resize and select events. Assemblies from LoadAssembly must be loaded
 * before LoadReader for their types to resolve.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Resources;
using System.Resources.Extensions;
using System.Reflection;
using System.Windows.Forms;
using System.Collections;

namespace Meldevio.WindowsForms.Editor {
  internal class EditorControl : UserControl {
    /// <summary>
    /// Root control made from the "$this" entry; it stays null until LoadReader runs, and every
    /// lookup, property setter and coordinate conversion depends on it.
    /// </summary>
    private Control host             = null;
    // Controls and components are stored in Resx-files with a pretty unsorted manner
    // The ones defined earlier in the file may include pointers to the ones defined later
    // To counter this, we save the component details and temporarily add the controls
    // and components later in the correct hierarchy and zOrder

    public event SelectControlHandler OnSelectControl;
    /// <summary>
    /// Raised after every drag step and after a keyboard move.
    /// </summary>
    public event MoveControlHandler OnMoveControl;
    /// <summary>
    /// Raised after every handle drag step and after a keyboard resize.
    /// </summary>
    public event ResizeControlHandler OnResizeControl;

    /// <summary>
    /// Target of drags and handle resizes; set by a left press on a non-handle control.
    /// </summary>
    private Control selectControl      = null;
    /// <summary>
    /// Set only between a left press and its release; MouseMove drags only while it is non-null.
    /// </summary>
    private Control moveControl        = null;
    /// <summary>
    /// Bounds taken at the press; moves add the pointer offset to this snapshot and resizes keep
    /// the opposite edges fixed against it.
    /// </summary>
    private Point selectControlPos     = new Point();
    private Size selectControlSize     = new Size();
    /// <summary>
    /// Child index before BringToFront, restored on release so a drag leaves the stacking order
    /// unchanged.
    /// </summary>
    private int selectControlZOrder    = 0;
    /// <summary>
    /// Press point in host client coordinates; drag offsets are measured from it.
    /// </summary>
    private Point downPos              = new Point();
    private Size moveOffset            = new Size();
    /// <summary>
    /// Grid spacing in pixels; snapping unit and normal keyboard step.
    /// </summary>
    private int gridSize               = 8;
    private bool snapToGrid            = true;
    private bool showGrid              = true;
    /// <summary>
    /// Handle being dragged; while non-null, every mouse message takes the resize path even once
    /// the pointer leaves the handle.
    /// </summary>
    private Tracker activeTracker      = null;
    /// <summary>
    /// Indexed by (int)TrackerKind in the constructor, so the enum values must lie within 0..7.
    /// </summary>
    private Tracker[] trackers         = new Tracker[8];
    /// <summary>
    /// Named components that are not controls; LoadReader clears it at the start of every load, so
    /// components from an earlier load stop being found.
    /// </summary>
    private ArrayList components       = new ArrayList();
    /// <summary>
    /// Assemblies from LoadAssembly, searched in load order when Type.GetType fails.
    /// </summary>
    private ArrayList assemblies       = new ArrayList();
    /// <summary>
    /// Last object created by AddComponent; SetComponentProperty targets it and FindControl("")
    /// returns it when it is a control.
    /// </summary>
    private Component activeComponent  = null;
    /// <summary>
    /// Control the handles surround; keyboard moves and resizes apply to it.
    /// </summary>
    private Control selected           = null;
    private CaptureEvents capturedEvents;
    /// <summary>
    /// Replaced on every load after the old helper is disposed, so only one helper at a time has
    /// hooks installed.
    /// </summary>
    private InputHookHelper inputHookHelper;

    public EditorControl() {
      Dock      = DockStyle.None;
      BackColor = Color.White;
      // One handle per TrackerKind, added as children of this control so they draw over the host;
      // (10,10) only holds until Select assigns a ClientControl and UpdatePosition places them.
      foreach(TrackerKind val in Enum.GetValues(typeof(TrackerKind))) {
        Tracker tracker     = new Tracker(val);
        tracker.Left        = 10;
        tracker.Top         = 10;
        trackers[(int)val]  = tracker;
        Controls.Add(tracker);
      }
    }

    public int GridSize { 
      get { return gridSize; }
      // No range check; snapping only runs when the value is above 1, so 0 or 1 disables it
      // without SnapIt dividing by zero.
      set { gridSize = value; }
    } 

    public bool SnapToGrid { 
      get { return snapToGrid;}
      // Mouse drags and handle resizes read this; keyboard steps ignore it.
      set { snapToGrid = value; }
    }

    public bool ShowGrid { 
      get { return showGrid; }
      set { showGrid = value; }
    }

    // Get TabPage from a control
    private TabPage GetTabPage(Control control) {

      if(control == null)
        return null;

      // Starts from the parent, so the control itself is never returned even when it is a TabPage.
      control = control.Parent;

      while(control != null) {

        if(control is TabPage) {
          return((TabPage)control);
        }

        control = control.Parent;
      }

      return(null);
    }

    // Hide trackers
    private void HideTrackers() {
      // Hidden during each drag step because they would otherwise sit at the previous bounds until
      // ShowTrackers moves them on release.
      for(int i = 0; i < trackers.Length; i++) {
        trackers[i].Visible = false;
      }
    }

    // Show trackers
    private void ShowTrackers() {
      for(int i = 0; i < trackers.Length; i++) {
        Tracker tracker = trackers[i];
        tracker.Visible = true;
        tracker.BringToFront();
        // Recomputes the handle position from the current bounds of its ClientControl.
        tracker.UpdatePosition();
      }
    }

    // Select a control
    private void Select(Control control) {

      // The enclosing tab is brought forward first so a control on a hidden page is visible when
      // its handles appear.
      TabPage tabPage = GetTabPage(control);

      if(tabPage != null && tabPage.Parent is TabControl) {
        ((TabControl)tabPage.Parent).SelectedTab = tabPage;
      }

      selected = control;

      for(int i = 0; i < trackers.Length; i++) {

        Tracker tracker = trackers[i];

        // With a null selection the handles fall back to the host and are hidden.
        if(selected != null) {
          tracker.ClientControl = control;
          tracker.Visible = true;
          tracker.BringToFront();
          tracker.UpdatePosition();
        }
        else {
          tracker.ClientControl = host;
          tracker.Visible = false;
        }
      }

      Invalidate();

      if(OnSelectControl != null)
        OnSelectControl(control);
    }

    // Move a control
    private void MoveControl(Control control) {

      // The offset is snapped, not the final position, so an off-grid control keeps its distance
      // from the grid. With GridSize 8, start X 13 and a drag of 11, SnapIt(11) is 8 and the new X
      // is 21.
      if(SnapToGrid && GridSize > 1) {
        moveOffset.Width  = SnapIt(moveOffset.Width);
        moveOffset.Height = SnapIt(moveOffset.Height);
      }

      // Always built from the press snapshot, so repeated MouseMove messages do not add up.
      control.Location = new Point(selectControlPos.X + moveOffset.Width, selectControlPos.Y + moveOffset.Height);

      ControlMoved(control);
    }

    // A control has moved
    private void ControlMoved(Control control) {

      Invalidate();

      if(OnMoveControl != null)
        OnMoveControl(control);
    }

    // Snap a coordinate to the grid
    private int SnapIt(int value) {

      // Rounds to the nearest multiple, and a value exactly halfway rounds toward zero. With
      // GridSize 8: 12 has rest 4, which is not above 4, so it becomes 8; 13 has rest 5 and
      // becomes 16; -13 has rest -5, below -4, and becomes -16. C# % keeps the sign of the
      // dividend, which is why the negative branch exists.
      if(value == 0)
        return 0;

      int pos   = value / GridSize;
      int rest  = value % GridSize;

      int snapped = GridSize * pos;

      if(rest > GridSize/2) {
        snapped += GridSize;
      }
      else if(rest < -GridSize/2) {
        snapped -= GridSize;
      }

      return snapped;
    }

    // Resize a control
    private void ResizeControl(Control control, Tracker tracker, Point pos) {

      // pos is the pointer in host client coordinates and is snapped as an absolute position.
      if(SnapToGrid && GridSize > 1) {
        pos.X = SnapIt(pos.X);
        pos.Y = SnapIt(pos.Y);
      }

      // Left and top handles move that edge to the pointer and change the size by the same amount
      // so the far edge stays still: start X 40 and width 100, left handle dragged to 24, gives
      // Left 24 and Width 40 - 24 + 100 = 116, right edge still at 140. Right and bottom handles
      // size from the fixed start position.
      switch(tracker.Kind) {
      case TrackerKind.Left: 
        control.Left  = pos.X;
        control.Width = selectControlPos.X - pos.X + selectControlSize.Width;
        break;
      case TrackerKind.LeftTop:     
        control.Left    = pos.X;
        control.Top     = pos.Y;
        control.Width   = selectControlPos.X - pos.X + selectControlSize.Width;
        control.Height  = selectControlPos.Y - pos.Y + selectControlSize.Height;
        break; case TrackerKind.Top: 
        control.Top     = pos.Y;
        control.Height  = selectControlPos.Y - pos.Y + selectControlSize.Height;
        break;
      case TrackerKind.RightTop: 
        control.Top     = pos.Y;
        control.Width   = pos.X - selectControlPos.X;
        control.Height  = selectControlPos.Y - pos.Y + selectControlSize.Height;
        break;
      case TrackerKind.Right: 
        control.Width = pos.X - selectControlPos.X;
        break;
      case TrackerKind.RightBottom: 
        control.Width   = pos.X - selectControlPos.X;
        control.Height  = pos.Y - selectControlPos.Y;
        break;
      case TrackerKind.Bottom: 
        control.Height = pos.Y - selectControlPos.Y;
        break;
      case TrackerKind.LeftBottom: 
        control.Left    = pos.X;
        control.Width   = selectControlPos.X - pos.X + selectControlSize.Width;
        control.Height  = pos.Y - selectControlPos.Y;
        break;
      }

      ControlResized(control);
    }

    // A control has resized
    private void ControlResized(Control control) {

      Invalidate();

      if(OnResizeControl != null)
        OnResizeControl(control);
    }

    // Get the point
    private Point GetPoint(Message message, Control control) {

      // The low 16 bits of LParam are the client x and the high 16 bits are y; the Int16 casts
      // keep negative coordinates when the pointer is left of or above the window.
      int x = (Int16)message.LParam;
      int y = (Int16)((uint)message.LParam >> 16);

      // Going through screen coordinates puts a point from any child into the single frame of the
      // host.
      Point pos = control.PointToScreen(new Point(x, y));
      return(host.PointToClient(pos));
    }

    // Handle mouse movement and other messages
    private void HandleCapturedMouseEvent(Message message, Control control) {

      // Handle mode also takes messages from other controls while activeTracker is set, so a
      // resize keeps going when the pointer outruns the handle.
      if(control is Tracker || activeTracker != null) {
        // Tracker or resize
        if(message.Msg == Win32.WM_LBUTTONDOWN) {
          if(control is Tracker) {
            activeTracker = control as Tracker;
          }
        }
        else if(message.Msg == Win32.WM_MOUSEMOVE) {
          Point point = GetPoint(message, control);

          // Resizing needs the left button held, which the MK_LBUTTON bit of WParam reports, and a
          // control chosen by an earlier press.
          if(((int)((IntPtr)message.WParam) & Win32.MK_LBUTTON) != 0 && (selectControl != null)) {
            HideTrackers();
            ResizeControl(selectControl, activeTracker, point);
          }
        }
        else if(message.Msg == Win32.WM_LBUTTONUP) {
          // Any release ends the resize and puts the handles back at the new bounds.
          ShowTrackers();
          activeTracker = null;
        }
      }
      // Move
      else {
        if(message.Msg == Win32.WM_LBUTTONDOWN) {
          Point point   = GetPoint(message, control);
          moveControl   = control;
          selectControl = control;

          // The snapshot and the z-order index are taken before BringToFront, so the control draws
          // on top during the drag while its real position in the stack is restored on release.
          selectControlPos   = control.Location;
          selectControlSize  = control.Size;

          downPos = point;
          // GetChildIndex needs a parent; controls reached here sit under the host, and the host
          // sits in this control.
          selectControlZOrder = control.Parent.Controls.GetChildIndex(selectControl);

          selectControl.BringToFront();
          Select(control);
          Focus();
        }
        else if(message.Msg == Win32.WM_MOUSEMOVE) {
          Point point = GetPoint(message, control);

          // Nothing moves until the pointer leaves the press point, so a click only selects.
          if((moveControl != null) && (point.X != downPos.X || point.Y != downPos.Y)) {
            moveOffset.Width  = point.X - downPos.X;
            moveOffset.Height = point.Y - downPos.Y;
            HideTrackers();
            MoveControl(selectControl);
          }
        }
        else if(message.Msg == Win32.WM_LBUTTONUP) {

          // Puts the control back at the stacking index it had before BringToFront.
          if(selectControl != null) {
            selectControl.Parent.Controls.SetChildIndex(selectControl, selectControlZOrder);
          }

          // Refreshed so a following keyboard step or handle resize starts from where the drag
          // ended.
          selectControlPos  = control.Location;
          selectControlSize = control.Size;

          ShowTrackers();
          moveControl = null;
        }
      }
    }

    // Handle keystrokes (control movement with keyboard)
    private void HandleKeyEvent(Message message, int vKey) {

      // Keys are ignored until something is selected.
      if(selected == null)
        return;

      bool control = ((Control.ModifierKeys & Keys.Control) != 0);
      bool shift = ((Control.ModifierKeys & Keys.Shift) != 0);

      // Alt, or Ctrl and Shift together, gives a one-pixel step; otherwise the step is GridSize.
      // Ctrl moves the control and Shift resizes it, with Ctrl checked first, so with GridSize 8
      // Ctrl alone moves 8 pixels and Ctrl+Shift moves 1. The four keys are compared as character
      // literals equal to their key codes.
      int step = (Control.ModifierKeys & Keys.Alt) != 0 || (control && shift) ? 1 : GridSize;

      if(vKey == '\'') {
        if(control)
          selected.Left += step;
        else if(shift)
          selected.Width += step;
      }
      else if(vKey == '%') {
        if(control)
          selected.Left -= step;
        else if(shift)
          selected.Width -= step;
      }
      else if(vKey == '&') {
        if(control)
          selected.Top -= step;
        else if(shift)
          selected.Height -= step;
      }
      else if(vKey == '(') {
        if(control)
          selected.Top += step;
        else if(shift)
          selected.Height += step;
      }

      // Reselecting places the handles at the new bounds and raises OnSelectControl.
      Select(selected);

      // Refreshed so the next mouse drag or handle resize starts from the bounds the key produced.
      selectControlPos = selected.Location;
      selectControlSize = selected.Size;

      // Whether Shift is held decides the event: OnResizeControl when it is down, OnMoveControl
      // otherwise.
      if(shift)
        ControlResized(selected);
      else
        ControlMoved(selected);

    }

    // Get a control position
    private Control FindControlAtPoint(Control container, Point pos) {

      // pos is relative to the container because child Bounds use the parent's coordinates; each
      // level down subtracts the child's Left and Top. Controls are tried in collection order,
      // which in Windows Forms runs from front to back, so the topmost visible hit wins.
      foreach(Control child in container.Controls) {
        if(!child.Visible)
          continue;
        if(child.Bounds.Contains(pos)) {

          Control control = FindControlAtPoint(child, new Point(pos.X - child.Left, pos.Y - child.Top));
          if(control == null) {
            return child;
          }
          return control;
        }
      }
      // Null when no child contains the point, so the caller can fall back to the container
      // itself.
      return null;
    }

    // Get the control under cursor
    private Control FindControlAtCursor(Control form, Point pos) {

      // Using WindowFromPoint function doesn't work properly for nested controls
      if(!form.Bounds.Contains(pos))
        return null;

      // Returns the deepest control under the point, or the form itself when no child is hit.
      Control control = FindControlAtPoint(form, pos);
      if(control == null)
        return form;
      return control;
    }

    // Get a control using screen coordinates
    private Control FindControlAtScreenPosition(Control form, Point p) {

      // Using WindowFromPoint function doesn't work properly for nested controls
      if(!form.RectangleToScreen(form.ClientRectangle).Contains(p)) {
        return null;
      }
      // Steps down one level at a time with GetChildAtPoint, skipping invisible and transparent
      // children, and keeps the last control reached, which is the deepest one under the point.
      // Called with this editor, so handles can be hit too.
      Control closestChild = form;
      Control control = null;
      for(; closestChild != null; closestChild = closestChild.GetChildAtPoint(closestChild.PointToClient(p), GetChildAtPointSkip.Invisible | GetChildAtPointSkip.Transparent)) {
        control = closestChild;
      }
      return control;
    }

    // Process the captured keyboard message
    private void ProcessKey(object sender, KeyboardMessageEventArgs e) {
    }

    // Get the point
    private Point GetPoint(HookPoint hookPoint, Control control) {
      // hookPoint is taken as a screen position and converted into host client coordinates.
      Point point = new Point(hookPoint.x, hookPoint.y);
      return(host.PointToClient(point));
    }

    // Process the captured mouse message
    private void ProcessMouse(object sender, MouseMessageEventArgs e) {
      // A point that comes with a control is relative to that control and becomes a screen point;
      // otherwise it is used as a screen point and hit-tested from this editor downward.
      Point point = new Point(e.Point.x, e.Point.y);
      Control control = null;

      if(e.Control != null) {
        point = e.Control.PointToScreen(point);
        control = e.Control;
      }

      if(control == null)
        control = FindControlAtScreenPosition(this, point);

      // A pointer outside the editor's client area finds no control and is ignored.
      if(control == null)
        return;

      // Runs the same handle-or-drag logic as HandleCapturedMouseEvent, with the message kind
      // taken from the hook arguments instead of the raw message number.
      if(control is Tracker || activeTracker != null) {
        // Tracker or resize
        if(e.MessageType == MouseMessage.LButtonDown) {
          if(control is Tracker) {
            activeTracker = control as Tracker;
          }
        }
        else if(e.MessageType == MouseMessage.MouseMove) {
          Point point2 = GetPoint(e.Point, control);

          // Only resizes while the left button is held and a control was picked by an earlier
          // press.
          if(((int)((IntPtr)e.WParam) & Win32.MK_LBUTTON) != 0 && (selectControl != null)) {
            HideTrackers();
            ResizeControl(selectControl, activeTracker, point2);
          }
        }
        else if(e.MessageType == MouseMessage.LButtonUp) {
          ShowTrackers();
          activeTracker = null;
        }
      }
      // Move
      else {
        if(e.MessageType == MouseMessage.LButtonDown) {
          Point point2  = GetPoint(e.Point, control);
          moveControl   = control;
          selectControl = control;

          selectControlPos   = control.Location;
          selectControlSize  = control.Size;

          downPos = point2;
          // The parent's child index is saved before BringToFront and put back on release.
          selectControlZOrder = control.Parent.Controls.GetChildIndex(selectControl);

          selectControl.BringToFront();
          Select(control);
          Focus();
        }
        else if(e.MessageType == MouseMessage.MouseMove) {
          Point point2 = GetPoint(e.Point, control);

          // A press without movement only selects the control.
          if((moveControl != null) && (point2.X != downPos.X || point2.Y != downPos.Y)) {
            moveOffset.Width  = point2.X - downPos.X;
            moveOffset.Height = point2.Y - downPos.Y;
            HideTrackers();
            MoveControl(selectControl);
          }
        }
        else if(e.MessageType == MouseMessage.LButtonUp) {

          if(selectControl != null) {
            selectControl.Parent.Controls.SetChildIndex(selectControl, selectControlZOrder);
          }

          // Refreshed so later keyboard steps and handle resizes start from the dropped position.
          selectControlPos   = control.Location;
          selectControlSize  = control.Size;

          ShowTrackers();
          moveControl = null;
        }
      }
    }

    // Do the control initialization
    private void InitializeControl(Control control) {
      // Runs right after the control is attached and before its resource properties are applied,
      // so a stored Enabled value still wins.
      control.Enabled = true;
    }

    //
    // Component manipulation
    //

    public void AddComponentToForm(string typeName, string name) {
 
      // Only Type.GetType is tried here, not the loaded assemblies; an unknown type becomes an
      // UnknownControl placeholder. Controls always land directly on the host, and a component
      // lacking a string Name is not registered but still becomes activeComponent.
      object control = null;
      Type type = Type.GetType(typeName);
      if(type == null) {
        control = new UnknownControl(typeName);
      }
      else {
        control = Activator.CreateInstance(type);
      }
      if(control is Control) {
        Control component = (Control)control;
        activeComponent = component;
        component.Name = name;
        host.Controls.Add(component);
      }
      else if(control is Component) {
        activeComponent = (Component)control;
        PropertyInfo p = activeComponent.GetType().GetProperty("Name");
        if(p != null && p.PropertyType.Equals(typeof(string))) {
          p.SetValue(activeComponent, name, null);
          components.Add(activeComponent);
        }
      }
    }

    // Create a host control
    public Control CreateHost(string typeName) {
 
      Control control = null;
      Type type = Type.GetType(typeName);

      // If the type isn't in the core lib, check if it is in one of the loaded plug-in libs
      if(type == null) {
        // Only the part before the first comma is kept, so "My.MainForm, MyLib" is looked up as
        // "My.MainForm" in each loaded assembly.
        string[] parts = typeName.Split(',');
        foreach(Assembly assembly in assemblies) {
          type = assembly.GetType(parts[0]);
          if(type != null)
            break;
        }
      }

      if(type == null) {
        // An unresolved host type falls back to a plain Form; every host gets the name
        // "HostControl".
        control = new System.Windows.Forms.Form();
      }
      else {
        control = Activator.CreateInstance(type) as Control;
      }
      control.Name = "HostControl";
      return(control);
    }

    // Add a component
    public void AddComponent(string parentName, string typeName, string name) {
 
      object control = null;
      Type type = Type.GetType(typeName);

      // If the type isn't in the core lib, check if it is in one of the loaded plug-in libs
      if(type == null) {
        string[] parts = typeName.Split(',');
        foreach(Assembly assembly in assemblies) {
          type = assembly.GetType(parts[0]);
          if(type != null)
            break;
        }
      }
      
      if(type == null) {
        control = new UnknownControl(typeName);
      }
      else {
        control = Activator.CreateInstance(type);
      }
      if(control is Control) {
        Control component = (Control)control;
        activeComponent = component;

        component.Name = name; // This needs to set before add, or otherwise won't be findable from the parent

        Control parentControl = null;

        // Empty, unknown or unresolvable parents put the control on the host. A dotted parent such
        // as "split.Panel1" reaches a control held in a property through FindControl.
        if(parentName == null || parentName == "")
          parentControl = host;
        else {
          parentControl = FindControl(parentName);
          if(parentControl == null)
            parentControl = host;
        }

        parentControl.Controls.Add(component);
        InitializeControl(component);
      }
      else if(control is Component) {
        // Components that are not controls are only registered when they have a string Name, the
        // property FindComponent searches on.
        activeComponent = (Component)control;
        PropertyInfo p = activeComponent.GetType().GetProperty("Name");
        if(p != null && p.PropertyType.Equals(typeof(string))) {
          p.SetValue(activeComponent, name, null);
          components.Add(activeComponent);
        }
      }
    }

    // Find an added component
    public Component FindComponent(string name) {
      // Reads each Name by reflection on every call; the first match wins, so a duplicate name
      // hides later components.
      for(int i = 0; i < components.Count; i++) {
        Component component = (Component)components[i];
        PropertyInfo p = component.GetType().GetProperty("Name");
        if(p != null && name == (string)p.GetValue(component, null))
          return(component);
      }
      return(null);
    }

    // Find an added control
    public Control FindControl(string name) {

      // An empty name returns the active component when it is a control. "a.B" finds control "a"
      // anywhere under the host and returns its property B if that holds a Control; a plain name
      // returns the first control with that Name at any depth. Only the first dot is split, so
      // "a.B.C" asks for a property literally named "B.C" and yields null.
      if(name != "") {
        int pos = name.IndexOf('.');
        if(pos >= 0) {

          string controlName  = name.Substring(0, pos);
          string propertyName = name.Remove(0, pos + 1);
          
          Control[] array = host.Controls.Find(controlName, true);
          if(array.Length > 0) {
            Control control = array[0];
            PropertyInfo pi = control.GetType().GetProperty(propertyName);
            if(pi != null) {
              object obj = pi.GetValue(control, null);
              if(obj is Control) {
                return((Control)obj);
              }
            }
          }
        }
        else {
          Control[] array = host.Controls.Find(name, true);
          if(array.Length > 0) {
            return(array[0]);
          }
        }
        return(null);
      }

      if(activeComponent is Control) {
        return((Control)activeComponent);
      }
      return(null);
    }

    // Set a list box item, adding empty items up to the index when needed
    private void ProcessListBoxItem(ListBox.ObjectCollection collection, string value, int index) {
      // An index of -1, meaning the property name had no index, addresses the first item. Padding
      // makes the slot exist before it is overwritten: index 2 on an empty list adds three empty
      // strings and replaces the third.
      if(index == -1)
        index = 0;

      while(collection.Count < index + 1)
        collection.Add("");

      collection[index] = value;
    }

    // Set a combo box item, adding empty items up to the index when needed
    private void ProcessComboBoxItem(ComboBox.ObjectCollection collection, string value, int index) {
      if(index == -1)
        index = 0;

      while(collection.Count < index + 1)
        collection.Add("");

      collection[index] = value;
    }

    // Set a tree node, adding empty nodes up to the index when needed
    private void ProcessTreeNode(TreeNodeCollection collection, TreeNode value, int index) {
      if(index == -1)
        index = 0;

      while(collection.Count < index + 1)
        collection.Add(new TreeNode());

      collection[index] = value;
    }

    // Set a list view group, adding empty groups up to the index when needed
    private void ProcessListViewGroup(ListViewGroupCollection collection, ListViewGroup value, int index) {
      if(index == -1)
        index = 0;

      while(collection.Count < index + 1)
        collection.Add(new ListViewGroup());

      collection[index] = value;
    }

    // Set a list view item, adding empty items up to the index when needed
    private void ProcessListViewItem(ListView.ListViewItemCollection collection, ListViewItem value, int index) {
      if(index == -1)
        index = 0;

      while(collection.Count < index + 1)
        collection.Add(new ListViewItem());

      collection[index] = value;
    }

    // Set a property of the active component
    public void SetComponentProperty(string propertyName, object value) {
      // Acts on the object AddComponent created last, so AddComponents applies properties right
      // after each creation.
      SetProperty(activeComponent, propertyName, value);
    }

    // Set a property of the host form
    public void SetFormProperty(string propertyName, object value) {
      SetProperty((Component)host, propertyName, value);
    }

    // Set a property using a context such as "button1.Text"
    public void SetContextProperty(string context, object value) {
      string componentName = context.Split('.')[0];
      // Everything after the first dot is passed on as a property path: "button1.Font.Bold" gives
      // "button1" and "Font.Bold".
      string propertyName = context.Substring(componentName.Length + 1, context.Length - componentName.Length - 1);
      SetProperty(componentName, propertyName, value);
    }

    // Set a property of a named component
    public void SetProperty(string componentName, string propertyName, object value) {
      Component component;

      // Null, empty or "$this" addresses the host; otherwise controls are searched before the
      // component list.
      if(componentName != null && componentName != "" && componentName != "$this") {
        Control[] array = host.Controls.Find(componentName, true);
        if(array.Length > 0)
          component = array[0];
        else
          component = FindComponent(componentName);
      }
      else {
        component = host;
      }

      SetProperty(component, propertyName, value);
    }

    // Set a property of a component. The property name may contain sub properties and an item index
    public void SetProperty(Component component, string propertyName, object value) {

      if(component == null)
        return;

      string[] names = propertyName.Split('.');
      int index = -1;
      object obj = component;
      PropertyInfo property;
      int i = 0;

      // Every segment but the last is read through a getter; a missing property or a null value
      // ends the call without an error.
      for(; i < names.Length - 1; i++) {
        property = obj.GetType().GetProperty(names[i]);
        if(property == null)
          return;

        obj = property.GetValue(obj, null);
        if(obj == null)
          return;
      }

      property = obj.GetType().GetProperty(names[i]);

      // A last segment that is not a property but ends in digits is split into a name and an
      // index: "Items3" on a ListBox becomes property "Items" with index 3. Every trailing digit
      // counts, so "Nodes12" gives 12.
      if(property == null) {
        // The name may end with an item index
        if(!Char.IsDigit(names[i][names[i].Length - 1]))
          return;

        string baseName = names[i];
        while(Char.IsDigit(baseName[baseName.Length - 1]))
          baseName = baseName.Remove(baseName.Length - 1, 1);

        index = Convert.ToInt32(names[i].Substring(baseName.Length, names[i].Length - baseName.Length), 10);
        property = obj.GetType().GetProperty(baseName);
        if(property == null)
          return;
      }

      // Collection branches need a value of the matching item type; any other value falls through
      // to a plain SetValue on the property.
      if(property.PropertyType.Equals(typeof(ListBox.ObjectCollection)) && value is string) {
        ProcessListBoxItem((ListBox.ObjectCollection)property.GetValue(obj, null), (string)value, index);
        return;
      }

      if(property.PropertyType.Equals(typeof(ComboBox.ObjectCollection)) && value is string) {
        ProcessComboBoxItem((ComboBox.ObjectCollection)property.GetValue(obj, null), (string)value, index);
        return;
      }

      if(property.PropertyType.Equals(typeof(TreeNodeCollection)) && value is TreeNode) {
        ProcessTreeNode((TreeNodeCollection)property.GetValue(obj, null), (TreeNode)value, index);
        return;
      }

      if(property.PropertyType.Equals(typeof(ListViewGroupCollection)) && value is ListViewGroup) {
        ProcessListViewGroup((ListViewGroupCollection)property.GetValue(obj, null), (ListViewGroup)value, index);
        return;
      }

      if(property.PropertyType.Equals(typeof(ListView.ListViewItemCollection)) && value is ListViewItem) {
        ProcessListViewItem((ListView.ListViewItemCollection)property.GetValue(obj, null), (ListViewItem)value, index);
        return;
      }

      // A string for a char property is reduced to its first character.
      if(property.PropertyType == typeof(char) && value is string) {
        value = ((string)value)[0];
      }

      property.SetValue(obj, value, null);
    }

    /// <summary>
    /// Text before the first dot, such as "button1" from "button1.Text".
    /// </summary>
    private string ParseName(string value) {
      int pos = value.IndexOf('.');
      // A name without a dot names no property
      return(pos < 0 ? value : value.Substring(0, pos));
    }

    private string ParseProperty(string value) {
      // With no dot IndexOf gives -1 and the whole string is returned.
      int pos = value.IndexOf('.');
      return(value.Substring(pos + 1));
    }

    // Show the form
    public void ShowForm() {

      // Leaves the 5-pixel margin LoadReader sets on the left and top, plus the same on the right
      // and bottom.
      Width  = host.Width  + 10;
      Height = host.Height + 10;

      host.Show();
    }

    /// <summary>
    /// Fills a collection through a method taking a typed array, in AddRange style. The owner is
    /// found as a control first, then as a component, and the items are components found by name.
    /// </summary>
    public void SetCollection(string componentName, string propertyName, string methodName, string itemType, string[] itemNames) {

      if(itemNames == null || itemNames.Length == 0)
        return;

      Component component = FindControl(componentName);
      if(component == null)
        component = FindComponent(componentName);
      if(component == null)
        return;

      PropertyInfo collectionProperty = component.GetType().GetProperty(propertyName);
      if(collectionProperty == null)
        return;

      object collection = collectionProperty.GetValue(component, null);
      if(collection == null)
        return;

      Component child = FindComponent(itemNames[0]);
      if(child == null)
        return;

      // If an item type is given use it
      Type type = null;
      if(itemType != null && itemType != "") {
        type = Type.GetType(itemType);
        // Try getting the system type with full name
        if(type == null) {
          // Appending the first item's assembly lets a framework type name given without an
          // assembly, such as "System.Windows.Forms.ToolStripItem", resolve against the assembly
          // that item came from.
          itemType = itemType + ", " + child.GetType().Assembly.FullName;
          type = Type.GetType(itemType);
        }
      }

      // Without a usable item type, tool strip items share ToolStripItem so mixed item kinds fit
      // one array; other items use the first item's runtime type.
      if(type == null) {
        if(child is ToolStripItem) {
          type = typeof(ToolStripItem);
        }
        else {
          type = child.GetType();
        }
      }

      // The cast to object[] relies on array covariance and so needs a reference element type. The
      // method is matched on this exact array type, and names not found stay null in the array.
      object[] items = (object[])Array.CreateInstance(type, itemNames.Length);

      MethodInfo method = collection.GetType().GetMethod(methodName, new Type[]{ items.GetType() });
      if(method == null)
        return;

      for(int i = 0; i < itemNames.Length; i++) {
        items[i] = FindComponent(itemNames[i]);
      }

      method.Invoke(collection, new object[]{ items });
    }

    public void LoadAssembly(string fileName) {
      // Only lookups made after this call see the assembly, so it has to be loaded before
      // LoadReader.
      Assembly assembly = Assembly.LoadFrom(fileName);
      if(assembly != null) {
        assemblies.Add(assembly);
      }
    }

    public void LoadResx(string fileName) {
      using(FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read)) {
        LoadResx(stream);
      }
    }

    // Read the components from the resource stream
    public void LoadResx(Stream stream) {
      // ResXResourceReader reads the XML .resx format; LoadResources uses
      // DeserializingResourceReader for compiled .resources data.
      ResXResourceReader reader = new ResXResourceReader(stream);
      LoadReader(reader);
    }

    public void LoadResources(string fileName) {
      using(FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read)) {
        LoadResources(stream);
      }
    }

    // Read the components from the resource stream
    public void LoadResources(Stream stream) {
      DeserializingResourceReader reader = new DeserializingResourceReader(stream);
      LoadReader(reader);
    }

    // Select a control
    public void SelectControl(string controlName) {
      // An unknown name clears the selection as well, because FindControl returns null.
      if(String.IsNullOrEmpty(controlName)) {
        Select(null);
      }
      else
        Select(FindControl(controlName));
    }

    // Add a component and its children recursively
    private void AddChildren(ResxComponent component, List<ResxComponent> components) {

      if(components.Count == 0)
        return;

      // Entries whose parentName matches this node move into its child list, and for "$this" so do
      // entries without a parent. The index only advances when nothing was removed, because Remove
      // shifts the next entry into the same slot. Entries whose parent never shows up stay in the
      // list and are never created.
      int i = 0;
      while(i < components.Count) {
        ResxComponent child = components[i];
        if(component.name == child.parentName || (component.name == "$this" && child.parentName == null)) {
          component.components.Add(child);
          components.Remove(child);
        }
        else {
          i++;
        }
      }

      foreach(ResxComponent child in component.components) {
        AddChildren(child, components);
      }

    }

    // Add the components to this tool
    private void AddComponents(ResxComponent component) {

      // Host properties are applied one by one, and a failing property is skipped without stopping
      // the rest.
      if(component.name == "$this") {
        foreach(ResxProperty property in component.properties) {
          try {
            SetFormProperty(property.name, property.value);
          }
          catch {
          }
        }
      }
      else {
        // A component that cannot be created returns before the loop below, so its whole subtree
        // is left out.
        try {
          AddComponent(component.parentName, component.type, component.name);
        }
        catch {
          return;
        }

        foreach(ResxProperty property in component.properties) {
          try {
            SetComponentProperty(property.name, property.value);
          }
          catch {
          }
        }
      }

      // Parents are created before their children so FindControl can resolve the parent name when
      // each child is added.
      foreach(ResxComponent child in component.components) {
        AddComponents(child);
      }
    }

    // Make sure the controls/components are in the z-order they are in the form
    private void SortComponents(ResxComponent component) {

      // Ascending zOrder: Controls.Add appends and index 0 is the front, so adding in this order
      // restores the stacking the file stored.
      if(component.components.Count > 1) {
        component.components.Sort(delegate(ResxComponent component1, ResxComponent component2) {
          return(component1.zOrder - component2.zOrder); 
        });
      }

      foreach(ResxComponent child in component.components) {
        SortComponents(child);
      }
    }

    // Load the resources from a resource reader
    public void LoadReader(IResourceReader reader) {
 
      // Entries keyed by component name; the list beside it keeps the same entries in reading
      // order so the tree can be built by removing matches.
      Hashtable components = new Hashtable();

      List<ResxComponent> allComponents = new List<ResxComponent>();

      string menuStripName = "";

      allComponents.Clear();
      this.components.Clear();

      // This assumes that certain types always have a Type property and others don't
      foreach(DictionaryEntry entry in reader) {

        string key = entry.Key.ToString();

        // Substring(2) drops the two-character key prefix before ParseName takes the component
        // name.
        if(key.IndexOf(".Type") > 0) {
          string name = ParseName(key.Substring(2));
          ResxComponent component = new ResxComponent();
          component.name = name;
          component.type = entry.Value.ToString();

          // This is a kludge
          if(component.type.IndexOf("System.Windows.Forms.MenuStrip,") == 0) {
            // With several menu strips the last one read is used as the parent below.
            menuStripName = name;
          }

          // The first Type entry for a name is kept and later duplicates are ignored.
          if(!components.Contains(name)) {
            components.Add(name, component);
            allComponents.Add(component);
          }
        }
      }

      // Get the parents of the components
      foreach(DictionaryEntry entry in reader) {

        string key = entry.Key.ToString();
        if(key.IndexOf(".Parent") > 0) {
          string name = ParseName(key.Substring(2));

          // Skip the host
          if(name == "$this")
            continue;

          // A parent of "$this" leaves parentName null, and AddChildren treats that as a direct
          // child of the host.
          string parentName = entry.Value.ToString();

          // Skip the parent host control
          if(parentName == "$this")
            continue;

          ResxComponent component = (ResxComponent)components[name];
          if(component != null) {
            component.parentName = parentName;
          }
        }
      }

      // This is also a kludge. Menu items don't usually have a parent, while a ToolStrip on the
      // form keeps its own, and with no menu strip the items stay on the form
      foreach(DictionaryEntry entry in components) {
        ResxComponent component = (ResxComponent)entry.Value;
        if(component.parentName == null && menuStripName != "" && component.type.IndexOf("System.Windows.Forms.ToolStrip") == 0 &&
           !typeof(Control).IsAssignableFrom(Type.GetType(component.type))) {
          component.parentName = menuStripName;
        }
      }

      // Get the zorder of all controls
      foreach(DictionaryEntry entry in reader) {
 
        string key = entry.Key.ToString();

        // Metadata keys such as Type, Parent and ZOrder contain ">>"; only ZOrder is read, and the
        // continue keeps all of them out of the property list.
        if(key.IndexOf(">>") >= 0) {
          // The separator property is >>

          key = key.Remove(0, 2);

          string name = ParseName(key);

          if(ParseProperty(key) == "ZOrder") {

            string value = entry.Value.ToString();

            ResxComponent component = (ResxComponent)components[name];
            int result;
            // A z-order that does not parse leaves the default ordering.
            if(Int32.TryParse(value, out result)) {
              component.zOrder = result;
            }
          }

          continue;
        }

        // Plain keys "name.Property" become properties of that component, for example Text from
        // "button1.Text"; keys whose name had no Type entry are dropped.
        string compName = ParseName(key);
        string property = ParseProperty(key);

        ResxComponent comp = (ResxComponent)components[compName];
        if(comp != null) {
          comp.Add(new ResxProperty(property, entry.Value));
        }
      }

      // The reader is closed only after all three passes over it.
      reader.Close();

      // The previous host is removed and disposed, so a load replaces the design instead of adding
      // to it.
      if(host != null) {
        Controls.Remove(host);
        host.Dispose();
      }

      host = null;

      // Create host control
      foreach(DictionaryEntry entry in components) {
        ResxComponent component = (ResxComponent)entry.Value;
        if(component.name == "$this") {
          host = CreateHost(component.type);
          break;
        }
      }

      // Make sure something is created
      if(host == null)
        host = new Form();
 
      // The 5-pixel offset matches the padding ShowForm adds.
      host.Left = 5;
      host.Top  = 5;
 
      // A top-level Form cannot be a child of another control, so TopLevel is turned off before
      // adding it.
      if(host is Form) {
        ((Form)host).TopLevel = false;
      }

      Controls.Add(host);
      InitializeControl(host);

      // A new CaptureEvents is created and subscribed on every load.
      capturedEvents = new CaptureEvents();
      capturedEvents.MouseMessageReceived += new CaptureEvents.MouseEvent(HandleCapturedMouseEvent);
      capturedEvents.KeyMessageReceived   += new CaptureEvents.KeyEvent(HandleKeyEvent);

      if(inputHookHelper != null)
        inputHookHelper.Dispose();
      inputHookHelper = new InputHookHelper();

      inputHookHelper.KeyboardMessage += ProcessKey;
      inputHookHelper.MouseMessage    += ProcessMouse;

      inputHookHelper.InstallHooks();

      // Without a "$this" entry the tree has no root, and only the empty host is shown.
      ResxComponent part = allComponents.Find(delegate(ResxComponent component) { return (component.name == "$this"); });
      if(part != null) {
        // Sort because components read from a file can have wrong hierarchy and z-order
        allComponents.Remove(part);
        AddChildren(part, allComponents);
        SortComponents(part);
        AddComponents(part);
      }

      ShowForm();

      // The loaded host starts out selected, with the handles drawn around it.
      Select(host);
    }

  }
}
