/*
 * Rebuilds a form from resource entries inside this control and lets the user select, drag and
 * resize its controls. LoadReader reads the entries in several passes (types, parents, z-order and
 * properties), replaces the host control, links the entries into a tree under "$this", and creates
 * them parent-first through AddComponent and the SetProperty overloads, which resolve types and
 * dotted property paths by reflection. Mouse input reaches two handlers subscribed in LoadReader,
 * HandleCapturedMouseEvent and ProcessMouse, which share the drag fields and run the same logic: a
 * press on a Tracker, or any message while a handle drag is active, resizes the selected control,
 * and any other press selects and drags it. LoadAssembly has to be called before LoadReader so
 * that types Type.GetType cannot resolve by itself are searched for in those assemblies.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.Reflection;
using System.Resources;
using System.IO;
using System.Collections.Generic;

using Meldevio.WindowsForms.Editor;

namespace Meldevio.WindowsForms.Editor
{
	/// <summary>
	/// Design surface that hosts a form loaded from resources and lets the user move and resize its controls.
	/// </summary>
	class EditorControl : UserControl
	{
		#region private data members

		/// <summary>
		/// Root control created from the "$this" entry by LoadReader and added to this control's
		/// Controls. It stays null until the first load, so GetPoint, FindControl, AddComponent and
		/// the property setters all depend on LoadReader having run; each later load disposes it
		/// and builds a new one.
		/// </summary>
		private Control host;

		/// <summary>
		/// Components that are not controls, kept so FindComponent can find them by name.
		/// AddComponent only adds one when it has a string Name property, and LoadReader never
		/// clears this list.
		/// </summary>
		private ArrayList components = new ArrayList();
		/// <summary>
		/// Assemblies from LoadAssembly; CreateHost and AddComponent search them, in load order,
		/// when Type.GetType returns null.
		/// </summary>
		private ArrayList assemblies = new ArrayList();

		// Get a list of all handles.
		private Tracker[] trackers = new Tracker[8];

		/// <summary>
		/// Control that a drag or handle resize acts on; set by a left press on a non-handle
		/// control and never reset to null in this class.
		/// </summary>
		private Control selectControl;
		/// <summary>
		/// Non-null only between a left press and the release on a control; MouseMove only drags
		/// while it is set.
		/// </summary>
		private Control moveControl;
		/// <summary>
		/// Location and size taken at the press; MoveControl adds the offset to this snapshot and
		/// ResizeControl keeps the opposite edges fixed against it, so neither accumulates error
		/// over many MouseMove messages.
		/// </summary>
		private Point selectControlPos;
		private Size selectControlSize;
		/// <summary>
		/// Child index in the parent before BringToFront, put back on release so dragging does not
		/// change the stacking order for good.
		/// </summary>
		private int selectControlZOrder;
		/// <summary>
		/// Press position in host client coordinates; each MouseMove offset is measured from it.
		/// </summary>
		private Point downPos;
		private Size moveOffset;
		/// <summary>
		/// Handle being dragged; while it is non-null every mouse message takes the resize path,
		/// even after the pointer leaves the handle.
		/// </summary>
		private Tracker activeTracker;

		/// <summary>
		/// Last object created by AddComponent or AddComponentToForm; SetComponentProperty writes
		/// to it and FindControl("") returns it when it is a control.
		/// </summary>
		private Component activeComponent;

		/// <summary>
		/// Control the handles currently surround; HandleKeyEvent moves or resizes this one.
		/// </summary>
		private Control selected;

		private CaptureEvents capturedEvents;
		/// <summary>
		/// Disposed and replaced on every LoadReader, so only the newest helper has hooks
		/// installed.
		/// </summary>
		private InputHookHelper inputHookHelper;

		/// <summary>
		/// Grid spacing in pixels, used as the snapping unit and as the normal keyboard step.
		/// </summary>
		private int gridSize = 8;
		private bool snapToGrid = true;
		private bool showGrid = true;

		#endregion

		#region Events

		/// <summary>
		/// Raised by Select with the chosen control, which is null when the selection is cleared.
		/// </summary>
		public event SelectControlHandler OnSelectControl;
		/// <summary>
		/// Raised after a mouse drag step and after a keyboard move.
		/// </summary>
		public event MoveControlHandler OnMoveControl;
		/// <summary>
		/// Raised after a handle drag step and after a keyboard resize.
		/// </summary>
		public event ResizeControlHandler OnResizeControl;

		#endregion

		#region Constructor & Destructor

		/// <summary>
		/// The handles are children of this control rather than of the host, so they draw over the
		/// designed form; (10,10) is only a starting spot until Select assigns a ClientControl and
		/// UpdatePosition places them.
		/// </summary>
		public EditorControl()
		{
			Dock = DockStyle.None;
			BackColor = Color.White;
			// Create each handle.

			foreach (TrackerKind kind in Enum.GetValues(typeof(TrackerKind))) {
				Tracker tracker = new Tracker(kind);

				tracker.Left = 10;
				tracker.Top = 10;

				trackers[(int)kind] = tracker;

				Controls.Add(tracker);
			}
		}

		#endregion

		#region Public properies and methods

		///<summary>
		/// Size of the grid.
		/// </summary>
		public int GridSize
		{
			get
			{
				return gridSize;
			}
			set
			{
				// No range check here; MoveControl and ResizeControl only snap when the value is
				// above 1, so 0 or 1 turns snapping off instead of making SnapIt divide by zero,
				// while HandleKeyEvent still uses the value as its step.
				gridSize = value;
			}
		}

		///<summary>
		/// Determines if the controls should be placed to grid.
		/// </summary>
		public bool SnapToGrid
		{
			get
			{
				return this.snapToGrid;
			}
			set
			{
				// Only mouse drags and handle resizes read this; keyboard steps use GridSize
				// whether or not snapping is on.
				this.snapToGrid = value;
			}
		}

		/// <summary>
		/// Determines if the grid should be shown.
		/// </summary>
		public bool ShowGrid
		{
			get
			{
				return this.showGrid;
			}
			set
			{
				this.showGrid = value;
			}
		}

		#endregion

		/// <summary>
		/// Walks up from the control's parent and returns the nearest TabPage ancestor, or null.
		/// The control itself is not tested, so passing a TabPage yields an enclosing page only
		/// when pages are nested.
		/// </summary>
		private TabPage GetTabPage(Control control)
		{
			if (control == null) {
				return null;
			}

			for (control = control.Parent; control != null; control = control.Parent) {
				TabPage page = control as TabPage;

				if (page != null) {
					return page;
				}
			}

			return null;
		}

		///<summary>
		/// Hides all handles.
		/// </summary>
		private void HideTrackers()
		{
			// Called on each drag or resize step, because the handles would otherwise stay at the
			// old bounds until ShowTrackers places them again on release.
			for(int i = 0; i < trackers.Length; i++ )
				trackers[i].Visible = false;
		}

		///<summary>
		/// Shows all handles.
		/// </summary>
		private void ShowTrackers()
		{
			// BringToFront keeps each handle above the host and its controls; UpdatePosition then
			// places it from the current bounds of its ClientControl.
			for(int i = 0; i < trackers.Length; i++ ){
				Tracker tracker = trackers[i];
				tracker.Visible = true;
				tracker.BringToFront();
				tracker.UpdatePosition();
			}
		}

		///<summary>
		/// Selects the control.
		/// </summary>
		private void Select(Control control)
		{
			// The owning tab is switched first so a control on a hidden page becomes visible
			// before its handles are shown.
			TabPage page = GetTabPage(control);

			if (page != null && page.Parent is TabControl) {
				TabControl tabControl = (TabControl)page.Parent;

				tabControl.SelectedTab = page;
			}

			selected = control;

			// With no selection the handles are bound to the host and hidden, so none of them
			// keeps pointing at the previously selected control.
			for(int i = 0; i < trackers.Length; i++ ) {
				Tracker tracker = trackers[i];

				if (selected != null) {
					tracker.ClientControl = control;
					tracker.Visible = true;
					tracker.BringToFront();
					tracker.UpdatePosition();
				} else {
					tracker.ClientControl = host;
					tracker.Visible = false;
				}
			}

			Invalidate();

			if (OnSelectControl != null) {
				OnSelectControl(control);
			}
		}

		///<summary>
		/// Move control to a new location.
		///</summary>
		private void MoveControl(Control control)
		{
			// Place control to grid
			if(SnapToGrid && GridSize > 1) {
				// The offset is snapped rather than the final position, so a control that starts
				// off the grid keeps its offset from it. With GridSize 8, a start X of 13 and a
				// drag of 11: SnapIt(11) gives 8, so the new X is 21.
				moveOffset.Width = SnapIt(moveOffset.Width);
				moveOffset.Height = SnapIt(moveOffset.Height);
			}

			// Built from the snapshot taken at the press, not from the current Location, so each
			// MouseMove sets the position afresh.
			control.Location = new Point(
				selectControlPos.X + moveOffset.Width, 
				selectControlPos.Y + moveOffset.Height);

			ControlMoved(control);
		}

		/// <summary>
		/// Shared by mouse dragging and keyboard moves so both repaint and raise OnMoveControl the
		/// same way.
		/// </summary>
		private void ControlMoved(Control control)
		{
			Invalidate();

			if (OnMoveControl != null) {
				OnMoveControl(control);
			}
		}

		/// <summary>
		/// Snap a value to grid.
		/// </summary>
		private int SnapIt(int value)
		{
			// Rounds to the nearest multiple of GridSize, with an exact half rounding toward zero.
			// With GridSize 8: 12 gives temp 1 and mod 4, which is not above 4, so 8; 13 gives mod
			// 5, so 16; -13 gives temp -1 and mod -5, below -4, so -16.
			if (value == 0) {
				return 0;
			}
			int temp = value / GridSize;

			int mod = value % GridSize;

			int snapValue = GridSize * temp;

			// C# % keeps the sign of the dividend, which is why negative values need the second
			// branch.
			if (mod > (GridSize / 2)) {
				snapValue += GridSize;
			} else if (mod < -(GridSize / 2)) {
				snapValue -= GridSize;
			}

			return snapValue;
		}

		/// <summary>
		/// pos is the pointer in host client coordinates and is snapped as an absolute position,
		/// unlike the offset in MoveControl. Dragging a left or top handle moves that edge to the
		/// pointer and widens the control by the same amount, so the opposite edge stays put: start
		/// X 40 and width 100, left handle to 24, gives Left 24 and Width 40 - 24 + 100 = 116,
		/// right edge still at 140. Right and bottom handles set the size from the fixed start
		/// position.
		/// </summary>
		private void ResizeControl(Control control, Tracker tracker, Point pos)
		{
			// Snap Control position to grid

			if (SnapToGrid && GridSize > 1) {
				pos.X = SnapIt(pos.X);
				pos.Y = SnapIt(pos.Y);
			}

			switch (tracker.Kind) {
				case TrackerKind.Left:
					control.Left = pos.X;
					control.Width = selectControlPos.X - pos.X + selectControlSize.Width;
					break;
				case TrackerKind.LeftTop:
					control.Left = pos.X;
					control.Top = pos.Y;
					control.Width = selectControlPos.X - pos.X + selectControlSize.Width;
					control.Height = selectControlPos.Y - pos.Y + selectControlSize.Height;
					break;
				case TrackerKind.Top:
					control.Top = pos.Y;
					control.Height = selectControlPos.Y - pos.Y + selectControlSize.Height;
					break;
				case TrackerKind.RightTop:
					control.Top = pos.Y;
					control.Width = pos.X - selectControlPos.X;
					control.Height = selectControlPos.Y - pos.Y + selectControlSize.Height;
					break;
				case TrackerKind.Right:
					control.Width = pos.X - selectControlPos.X;
					break;
				case TrackerKind.RightBottom:
					control.Width = pos.X - selectControlPos.X;
					control.Height = pos.Y - selectControlPos.Y;
					break;
				case TrackerKind.Bottom:
					control.Height = pos.Y - selectControlPos.Y;
					break;
				case TrackerKind.LeftBottom:
					control.Left = pos.X;
					control.Width = selectControlPos.X - pos.X + selectControlSize.Width;
					control.Height = pos.Y - selectControlPos.Y;
					break;
			}

			ControlResized(control);
		}

		/// <summary>
		/// Raises the on resize control event.
		/// </summary>
		/// <param name="control">The object that was resized.</param>
		private void ControlResized(Control control)
		{
			Invalidate();

			if (OnResizeControl != null) {
				OnResizeControl(control);
			}
		}

		/// <summary>
		/// LParam holds the client x in its low 16 bits and y in its high 16 bits; the short casts
		/// keep negative coordinates when the pointer is left of or above the window. Going through
		/// screen coordinates puts points from any child into the single frame of the host.
		/// </summary>
		private Point GetPoint(Message message, Control control)
		{
			int xPos = (short)((int)message.LParam);
			int yPos = (short)((int)message.LParam >> 16);

			Point point = control.PointToScreen(new Point(xPos, yPos));

			return host.PointToClient(point);
		}

		///<summary>
		/// Handle the event captured from the designer window.
		///</summary>
		private void HandleCapturedMouseEvent(Message message, Control control)
		{
			// Handle mode also catches messages from other controls while activeTracker is set, so
			// a resize drag continues when the pointer runs ahead of the handle.
			if (control is Tracker || activeTracker != null) {
				if (message.Msg==0x201) { // LButtonDown
					if (control is Tracker) { // Clicked on one of the handles
						activeTracker = control as Tracker;
					}
				} else if(message.Msg==0x200) { // MouseMove
					Point pos = GetPoint(message, control);

					if (((int)message.WParam & 0x0001) != 0 && selectControl != null) { // Left mouse button + move
						HideTrackers();
						ResizeControl(selectControl, activeTracker, pos);
					}
				} else if(message.Msg==0x202) { // LButtonUp
					// Any release in handle mode ends the resize and shows the handles again at
					// the new bounds.
					ShowTrackers();
					activeTracker = null;
				}
			} else {
				if (message.Msg == 0x201) { // LButtonDown
					// The snapshot and the saved z-order index are taken before BringToFront, so
					// the dragged control shows above its siblings while its real stacking is put
					// back on release.
					Point downPos = GetPoint(message, control);

					moveControl = control;
					selectControl = control;
					selectControlPos = control.Location;
					selectControlSize = control.Size;
					this.downPos = downPos;
					// GetChildIndex needs a parent; every control reached here sits under the
					// host, and the host itself sits in this control.
					selectControlZOrder = control.Parent.Controls.GetChildIndex(selectControl);
					selectControl.BringToFront();

					Select(control);

					this.Focus();
				} else if(message.Msg==0x200) { // MouseMove
					Point pos = GetPoint(message, control);

					// The control only moves once the pointer has left the press point, so a plain
					// click selects without moving anything.
					if (moveControl != null && (pos.X != downPos.X || pos.Y != downPos.Y)) {
						moveOffset.Width = pos.X - downPos.X;
						moveOffset.Height = pos.Y - downPos.Y;

						HideTrackers();
						MoveControl(selectControl);
					}
				} else if(message.Msg==0x202) { // LButtonUp
					if (selectControl != null) {
						selectControl.Parent.Controls.SetChildIndex(selectControl, selectControlZOrder);
					}
					// The snapshot is refreshed so the next keyboard step or handle resize starts
					// from the bounds left by the drag.
					selectControlPos = control.Location;
					selectControlSize = control.Size;

					ShowTrackers();
					moveControl = null;
				}
			}
		}

		/// <summary>
		/// Handle the key event captured from the designer window.
		/// </summary>
		private void HandleKeyEvent(Message message, int vKey)
		{
			// Keys do nothing until something has been selected.
			if (selected == null) {
				return;
			}

			bool shift = (ModifierKeys & Keys.Shift) != 0;
			bool control = (ModifierKeys & Keys.Control) != 0;

			// Alt, or Shift and Ctrl together, gives a one-pixel step; otherwise the step is
			// GridSize. With GridSize 8, Shift+Right moves 8 pixels, and Shift+Ctrl+Right takes
			// the Shift branch and moves 1 pixel. An arrow with neither modifier changes nothing,
			// yet still reselects and raises OnMoveControl.
			int step = ((ModifierKeys & Keys.Alt) != 0 || (shift && control)) ? 1 : GridSize;

			if (vKey == 39) { // Key right arrow.
				if (shift) {
					selected.Left += step;
				} else if (control) {
					selected.Width += step;
				}
			} else if (vKey == 37) { // Key left arrow.
				if (shift) {
					selected.Left -= step;
				} else if (control) {
					selected.Width -= step;
				}
			} else if (vKey == 38) { // Key up arrow.
				if (shift) {
					selected.Top -= step;
				} else if (control) {
					selected.Height -= step;
				}
			} else if (vKey == 40) { // Key down arrow.
				if (shift) {
					selected.Top += step;
				} else if (control) {
					selected.Height += step;
				}
			}

			// Update high light and trackers.
			Select(selected);

			// Refreshed so a mouse drag or handle resize that starts next uses the bounds the key
			// just produced.
			selectControlPos = selected.Location;
			selectControlSize = selected.Size;

			// Whether Ctrl is held decides the event: OnResizeControl when it is down,
			// OnMoveControl otherwise.
			if (control) {
				ControlResized(selected);
			} else {
				ControlMoved(selected);
			}
		}

		#region Find controls

		/// <summary>
		/// Return the control at the specified point on the specified container
		/// Iterates recursively through container to find the deepest child control
		/// at that location.
		/// </summary>
		/// <param name="container">Parent container</param>
		/// <param name="pos">Point on the container</param>
		private Control FindControlAtPoint( Control container, Point pos )
		{
			// pos is relative to the container, since child Bounds are in the parent's
			// coordinates, and each step down subtracts the child's Left and Top. The first
			// visible child in Controls order that contains the point wins, and in Windows Forms
			// index 0 is the front-most, so overlapping controls resolve to the topmost. Null
			// means no child was hit, which lets the caller fall back to the container.
			Control child;
			foreach(Control c in container.Controls)
			{
				if( c.Visible && c.Bounds.Contains(pos) ) {
					child = FindControlAtPoint( c, new Point( pos.X-c.Left, pos.Y-c.Top ) );

					if( child == null )
						return c;
					else
						return child;
				}
			}

			return null;
		}

		/// <summary>
		/// Returns null when the point is outside the form, otherwise the deepest control found
		/// there, or the form itself when no child is hit.
		/// </summary>
		private Control FindControlAtCursor( Control form, Point pos)
		{
			if (!form.Bounds.Contains(pos)) {
				return null;
			}
			Control control = FindControlAtPoint( form, pos );

			if( control != null )
				return control;

			return form;
		}

		/// <summary>
		/// Works in screen coordinates: starting from the form, GetChildAtPoint (skipping
		/// transparent and invisible children) steps down one level at a time, and the last control
		/// reached is the deepest one under the point. ProcessMouse passes this editor, so the
		/// handles, which are its children, can be found too.
		/// </summary>
		private Control FindControlAtScreenPosition(Control form, Point p)
		{
			if (!form.RectangleToScreen(form.ClientRectangle).Contains(p)) {
				return null;
			}

			Control container = form;
			Control child = null;

			while (container != null) {
				child = container;
				container = container.GetChildAtPoint(container.PointToClient(p), GetChildAtPointSkip.Transparent | GetChildAtPointSkip.Invisible);
			}

			return child;
		}
		#endregion

		/// <summary>
		/// Handle Windows messages from global hook.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event arguments.</param>
		private void ProcessKey(object sender, KeyboardMessageEventArgs e)
		{
		}

		/// <summary>
		/// hookPoint is taken as a screen position and converted straight into host client
		/// coordinates.
		/// </summary>
		private Point GetPoint(HookPoint hookPoint, Control control)
		{
			Point point = new Point(hookPoint.x, hookPoint.y);

			return host.PointToClient(point);
		}

		///<summary>
		/// Handle the event captured.
		///</summary>
		private void ProcessMouse(object sender, MouseMessageEventArgs e)
		{
				// When the hook names a control, its point is relative to that control and is
				// turned into screen coordinates; otherwise it is taken as a screen point and
				// hit-tested from this editor downward.
				Point point = new Point(e.Point.x, e.Point.y);
				Control control = null;

				if (e.Control != null) {
					point = e.Control.PointToScreen(point);
					control = e.Control;
				}

			    if( control == null )
				    control = FindControlAtScreenPosition(this, point);

				// Messages outside this editor's client area find no control and are ignored.
				if (control == null)
					return;

				// Dragging trackers
				if( control is Tracker || activeTracker != null ) {
					if (e.MessageType == MouseMessage.LButtonDown) { // LButtonDown
						if( control is Tracker) { // Clicked on one of the handles
							activeTracker = control as Tracker;
						}
					} else if (e.MessageType == MouseMessage.MouseMove) { // MouseMove
						Point pos = GetPoint(e.Point, control);

						if ((e.WParam & 0x0001) != 0 && selectControl != null) { // Left mouse button + move
							HideTrackers();
							ResizeControl(selectControl, activeTracker, pos);
						}
					} else if (e.MessageType == MouseMessage.LButtonUp) { // LButtonUp
						ShowTrackers();
						activeTracker = null;
					}
				} else { /* Dragging control */

					// Control is selected from designer shell

					if (e.MessageType == MouseMessage.LButtonDown) {
						Point downPos = GetPoint(e.Point, control);

						moveControl = control;
						selectControl = control;
						selectControlPos = control.Location;
						selectControlSize = control.Size;
						this.downPos = downPos;
						selectControlZOrder = control.Parent.Controls.GetChildIndex(selectControl);
						selectControl.BringToFront();

						Select(control);

						this.Focus();
					} else if (e.MessageType == MouseMessage.MouseMove) {
						Point pos = GetPoint(e.Point, control);

						if (moveControl != null && (pos.X != downPos.X || pos.Y != downPos.Y)) {
							moveOffset.Width = pos.X - downPos.X;
							moveOffset.Height = pos.Y - downPos.Y;

							HideTrackers();
							MoveControl(selectControl);
						}
					} else if (e.MessageType == MouseMessage.LButtonUp) {
						if (selectControl != null) {
							selectControl.Parent.Controls.SetChildIndex(selectControl, selectControlZOrder);
						}
						selectControlPos = control.Location;
						selectControlSize = control.Size;

						ShowTrackers();
						moveControl = null;
					}
				}
		}

		/// <summary>
		/// Runs right after a control is attached and before its resource properties are applied,
		/// so a stored Enabled value still takes effect afterward.
		/// </summary>
		private void InitializeControl(Control control)
		{
			control.Enabled = true;
		}

		/// <summary>
		/// Only Type.GetType is tried here, not the loaded assemblies; an unresolved name becomes
		/// an UnknownControl placeholder. Controls always go straight onto the host. A component
		/// without a string Name is left out of the components list but still becomes
		/// activeComponent.
		/// </summary>
		public void AddComponentToForm(string typeName, string name)
		{
			object obj = null;

			Type type = Type.GetType(typeName);

			if (type == null) {
				obj = new UnknownControl(typeName);
			} else {
				obj = Activator.CreateInstance(type);
			}

			if (obj is Control) {
				Control control = (Control)obj;

				activeComponent = control;

				control.Name = name;

				host.Controls.Add(control);
			} else if(obj is Component) {
				activeComponent = (Component)obj;

				PropertyInfo namePropertyInfo = activeComponent.GetType().GetProperty("Name");

				if (namePropertyInfo != null && namePropertyInfo.PropertyType.Equals(typeof(string))) {
					namePropertyInfo.SetValue(activeComponent, name, null);

					components.Add(activeComponent);
				}
			}
		}

		/// <summary>
		/// When Type.GetType fails, the part before the first comma is looked up in each loaded
		/// assembly, so "My.MainForm, MyLib" is searched as "My.MainForm". An unresolved type gives
		/// a plain Form; either way the host is named "HostControl".
		/// </summary>
		public Control CreateHost(string typeName)
		{
			Control host = null;

			Type type = Type.GetType(typeName);

			if (type == null) {
				string[] sections = typeName.Split(',');

				foreach (Assembly assembly in assemblies) {
					type = assembly.GetType(sections[0]);
					if (type != null) {
						break;
					}
				}
			}

			if (type == null) {
				host = new Form(); 
			} else {
				host = Activator.CreateInstance(type) as Control; 
			}

			host.Name = "HostControl";

			return host;
		}

		/// <summary>
		/// Types resolve as in CreateHost, with UnknownControl as the placeholder when nothing
		/// matches.
		/// </summary>
		public void AddComponent( string parentName, string typeName, string name )
		{
			object obj = null;

			Type type = Type.GetType(typeName);

			if (type == null) {
				string[] sections = typeName.Split(',');

				foreach (Assembly assembly in assemblies) {
					type = assembly.GetType(sections[0]);
					if (type != null) {
						break;
					}
				}
			}

			if (type == null) {
				obj = new UnknownControl(typeName); 
			} else {
				obj = Activator.CreateInstance(type); 
			}

			if (obj is Control) {
				Control control = (Control)obj;

				activeComponent = control;

				control.Name = name;

				Control parent = null;

				// parentName may also be a dotted path such as "split.Panel1", which FindControl
				// resolves to a control held in a property; an unknown parent puts the control on
				// the host instead of dropping it.
				if (parentName == null || parentName == "") {
					parent = host;
				} else {
					parent = FindControl(parentName);

					if (parent == null) {
						parent = host;
					}
				}

				parent.Controls.Add(control);

				InitializeControl(control);
			} else if(obj is Component) {
				activeComponent = (Component)obj;

				PropertyInfo namePropertyInfo = activeComponent.GetType().GetProperty("Name");

				if (namePropertyInfo != null && namePropertyInfo.PropertyType.Equals(typeof(string))) {
					namePropertyInfo.SetValue(activeComponent, name, null);

					components.Add(activeComponent);
				}
			}
		}

		/// <summary>
		/// Linear search that reads each Name by reflection; the first match wins, so a repeated
		/// name hides later components.
		/// </summary>
		public Component FindComponent( string name )
		{
			for( int i = 0; i < components.Count; i++ ) {
				Component component = (Component)components[i];
				PropertyInfo namePropertyInfo = component.GetType().GetProperty("Name");

				if (namePropertyInfo != null && name == (string)namePropertyInfo.GetValue(component, null)) {
					return component;
				}
			}

			return null;
		}

		/// <summary>
		/// Three forms: an empty name returns the active component if it is a control; "a.B" finds
		/// control "a" anywhere under the host and returns its property B if that holds a Control;
		/// a plain name returns the first control with that Name at any depth. Only one dot is
		/// split off, so "a.B.C" looks for a property literally named "B.C" and yields null.
		/// </summary>
		public Control FindControl( string name )
		{
			if (name != "") {
				// Check if there is a subproperty like panel.misc.text
				int pos = name.IndexOf('.');

				if( pos >= 0 ) {
					// Split into the object name and the property
					string controlName = name.Substring(0, pos);
					string propertyName = name.Remove(0, pos + 1);

					Control[] controls = host.Controls.Find(controlName, true);

					if (controls.Length == 0) {
						return null;
					}

					Control control = controls[0];

					// Search for the property
					PropertyInfo propertyInfo = control.GetType().GetProperty(propertyName);

					if( propertyInfo != null ) {

						// Get the value of the property

						object value = propertyInfo.GetValue( control, null );

						if( value is Control ) {
							return (Control)value;
						}
					}
				} else { // Normal property
					Control[] controls = host.Controls.Find(name, true);

					if (controls.Length != 0) {
						return controls[0];
					}
				}

				return null;

			} else { // Local (active) component/control

				if (activeComponent is Control) {
					return (Control)activeComponent;
				} else {
					return null;
				}
			}
		}

		#region Private methods

		/// <summary>
		/// An index of -1 means the property name carried no index and is treated as 0. The list is
		/// padded with empty strings until the index exists and that slot is overwritten: index 2
		/// on an empty list adds three empty strings and replaces the third.
		/// </summary>
		private void ProcessListBoxItem(ListBox.ObjectCollection collection, string value, int index)
		{
			if (index == -1)
				index = 0;

			while(collection.Count < index + 1)
				collection.Add("");

			collection[index] = value;
		}

		private void ProcessComboBoxItem(ComboBox.ObjectCollection collection, string value, int index)
		{
			if (index == -1)
				index = 0;

			while(collection.Count < index + 1)
				collection.Add("");

			collection[index] = value;
		}


		/// <summary>
		/// Same padding scheme, with empty TreeNode objects as fillers.
		/// </summary>
		private void ProcessTreeNode(TreeNodeCollection collection, TreeNode value, int index)
		{
			if (index == -1)
				index = 0;

			while(collection.Count < index + 1)
				collection.Add(new TreeNode());

			collection[index] = value;
		}

		/// <summary>
		/// Same padding scheme, with empty ListViewGroup objects as fillers.
		/// </summary>
		private void ProcessListViewGroup(ListViewGroupCollection collection, ListViewGroup value, int index)
		{
			if (index == -1)
				index = 0;

			while(collection.Count < index + 1)
				collection.Add(new ListViewGroup());

			collection[index] = value;
		}

		/// <summary>
		/// Same padding scheme, with empty ListViewItem objects as fillers.
		/// </summary>
		private void ProcessListViewItem(ListView.ListViewItemCollection collection, ListViewItem value, int index)
		{
			if (index == -1)
				index = 0;

			while(collection.Count < index + 1)
				collection.Add(new ListViewItem());

			collection[index] = value;
		}

		#endregion

		/// <summary>
		/// Targets whatever AddComponent created last, so AddComponents calls it right after each
		/// creation and before the next one.
		/// </summary>
		public void SetComponentProperty( string propertyName, object value )
		{
			SetProperty(activeComponent, propertyName, value);
		}

		public void SetFormProperty(string propertyName, object value)
		{
			SetProperty(host, propertyName, value);
		}

		/// <summary>
		/// Splits at the first dot only and passes the rest on as a property path:
		/// "button1.Font.Bold" becomes name "button1" and property "Font.Bold".
		/// </summary>
		public void SetContextProperty( string context, object value )
		{
			string[] sections = context.Split('.');
			string name = sections[0];
			string propertyName = context.Substring(name.Length + 1, context.Length - name.Length - 1);

			SetProperty( name, propertyName, value );
		}

		/// <summary>
		/// Null, empty or "$this" addresses the host. Controls under the host are searched before
		/// the component list, so a control wins over a component with the same name.
		/// </summary>
		public void SetProperty( string componentName, string propertyName, object value )
		{
			Component component;

			if (componentName != null && componentName != "" && componentName != "$this") {
				Control[] controls = host.Controls.Find(componentName, true);

				if (controls.Length != 0) {
					component = controls[0];
				} else {
					component = FindComponent(componentName);
				}
			} else {
				component = host;
			}

			SetProperty(component, propertyName, value);
		}

		/// <summary>
		/// Follows every segment but the last through property getters and quietly returns if one
		/// is missing or yields null. If the last segment is not a property but ends in digits, the
		/// digits become an item index: "Items2" on a ListBox turns into property "Items" with
		/// index 2 and goes to ProcessListBoxItem.
		/// </summary>
		public void SetProperty( Component component, string propertyName, object value )
		{
			if( component == null )
				return;

			string[] sections = propertyName.Split('.');
			int arrayIndex = -1;

			object obj = component;
			PropertyInfo propertyInfo;

			for( int i = 0; i < sections.Length - 1; i++ ) {
				propertyInfo = obj.GetType().GetProperty( sections[ i ] );
				
				if( propertyInfo == null )
					return;

				obj = propertyInfo.GetValue( obj, null );

				if( obj == null )
					return;
			}

			propertyInfo = obj.GetType().GetProperty( sections[ sections.Length - 1 ] );

			if( propertyInfo == null ) {

				//  Column3 -> Column0
				String lastName = sections[ sections.Length - 1 ];
				if( Char.IsDigit( lastName[ lastName.Length - 1 ] ) ) {
					String propName = lastName;

					while( Char.IsDigit( propName[ propName.Length - 1 ] ) )
						propName = propName.Remove( propName.Length - 1, 1);

					// Every trailing digit is part of the index, so "Nodes12" gives index 12.
					arrayIndex = Convert.ToInt32( lastName.Substring( propName.Length , lastName.Length - propName.Length ), 10 );

					propertyInfo = obj.GetType().GetProperty( propName );
					if( propertyInfo == null )
						return;
				} else
					return;
			}

			// Each collection branch needs a value of the matching item type; anything else, such
			// as a string for a TreeNodeCollection, falls through to a plain SetValue.
			if( propertyInfo.PropertyType.Equals( typeof( ListBox.ObjectCollection )) &&
				(value is string) ) {
				ProcessListBoxItem( (ListBox.ObjectCollection)propertyInfo.GetValue(obj, null), (string)value, arrayIndex );
			} else if( propertyInfo.PropertyType.Equals( typeof( ComboBox.ObjectCollection )) &&
				(value is string) ) {
				ProcessComboBoxItem( (ComboBox.ObjectCollection)propertyInfo.GetValue(obj, null), (string)value, arrayIndex );
			} else if( propertyInfo.PropertyType.Equals( typeof( TreeNodeCollection )) &&
				(value is TreeNode) ) {
				ProcessTreeNode( (TreeNodeCollection)propertyInfo.GetValue(obj, null), (TreeNode)value, arrayIndex );
			} else if( propertyInfo.PropertyType.Equals( typeof( ListViewGroupCollection)) &&
				(value is ListViewGroup) ) {
				ProcessListViewGroup( (ListViewGroupCollection)propertyInfo.GetValue(obj, null), (ListViewGroup)value, arrayIndex );
			} else if( propertyInfo.PropertyType.Equals( typeof( ListView.ListViewItemCollection)) &&
				(value is ListViewItem) ) {
				ProcessListViewItem( (ListView.ListViewItemCollection)propertyInfo.GetValue(obj, null), (ListViewItem)value, arrayIndex );
			} else {
				// A string aimed at a char property is reduced to its first character.
				if (propertyInfo.PropertyType == typeof(char) && value is string) {
					value = ((string)value)[0];
				}
				propertyInfo.SetValue( obj, value, null );
			}
		}

		#region RESX parsing

		/// <summary>
		/// Text before the first dot, as in "button1" from "button1.Text".
		/// </summary>
		private string ParseName(string value)
		{
			int pos = value.IndexOf('.');
			// A name without a dot names no property
			return pos < 0 ? value : value.Substring(0, pos);
		}

		/// <summary>
		/// Everything after the first dot; with no dot IndexOf returns -1 and the whole string
		/// comes back.
		/// </summary>
		private string ParseProperty(string value)
		{
			int pos = value.IndexOf('.');
			return value.Substring(pos + 1);
		}

		public void ShowForm()
		{
			// Ten pixels larger than the host, matching the 5-pixel offset LoadReader gives the
			// host on each side.
			Width = host.Width + 10;
			Height = host.Height + 10;

			host.Show();
		}

		/// <summary>
		/// Fills a collection through a method taking a typed array, as an AddRange-style call. The
		/// owner is looked up as a control first, then as a component, and every item is looked up
		/// by name with FindComponent.
		/// </summary>
		public void SetCollection(string componentName, string propertyName, string methodName, string itemType, string[] itemNames)
		{
			if (itemNames == null || itemNames.Length == 0) {
				return;
			}

			Component component = FindControl(componentName);
			if (component == null) {
				component = FindComponent(componentName);
			}
			if (component == null) {
				return;
			}

			PropertyInfo propertyInfo = component.GetType().GetProperty(propertyName);
			if (propertyInfo == null) {
				return;
			}

			object obj = propertyInfo.GetValue(component, null);
			if (obj == null) {
				return;
			}

			Component comp = FindComponent(itemNames[0]);
			if (comp == null) {
				return;
			}

			Type type = null;
			// A type name that fails on its own is retried with the first item's assembly name
			// appended, so a framework type given without its assembly, such as
			// "System.Windows.Forms.ToolStripItem", resolves against the assembly that item came
			// from.
			if (itemType != null && itemType != "") {
				type = Type.GetType(itemType);

				if (type == null) {
					itemType +=  ", " + comp.GetType().Assembly.FullName;

					type = Type.GetType(itemType);
				}
			}

			// Without a usable item type, tool strip items use ToolStripItem so mixed item kinds
			// fit one array; anything else uses the first item's runtime type.
			if (type == null) {
				if (comp is ToolStripItem) {
					type = typeof(ToolStripItem);
				} else {
					type = comp.GetType();
				} 
			}

			// The cast to object[] relies on array covariance, so the element type has to be a
			// reference type. The method is matched on this exact array type, and names that are
			// not found leave null entries.
			object[] items = (object[])Array.CreateInstance(type, itemNames.Length);

			MethodInfo methodInfo = obj.GetType().GetMethod(methodName, new Type[] { items.GetType() });
			if (methodInfo == null) {
				return;
			}

			for (int i = 0; i < itemNames.Length; i++) {
				items[i] = FindComponent(itemNames[i]);
			}

			methodInfo.Invoke(obj, new object[] { items });
		}

		/// <summary>
		/// Only affects type lookups made after this call, so assemblies need loading before
		/// LoadReader.
		/// </summary>
		public void LoadAssembly(string fileName)
		{
			Assembly assembly = Assembly.LoadFrom(fileName);

			if (assembly != null) {
				assemblies.Add(assembly);
			}
		}

		public void LoadResx(string fileName)
		{
			using (FileStream stream = new FileStream (fileName, FileMode.Open, FileAccess.Read)) {
				LoadResx(stream);
			}
		}

		/// <summary>
		/// ResXResourceReader reads the XML .resx format; the Stream overload of LoadResources
		/// below uses ResourceReader for compiled .resources data.
		/// </summary>
		public void LoadResx(Stream stream)
		{
			LoadReader(new ResXResourceReader(stream));
		}

		public void LoadResources(string fileName)
		{
			using (FileStream stream = new FileStream (fileName, FileMode.Open, FileAccess.Read)) {
				LoadResources(stream);
			}
		}

		public void LoadResources(Stream stream)
		{
			LoadReader(new ResourceReader(stream));
		}

		/// <summary>
		/// An empty name and an unknown name both clear the selection and hide the handles, since
		/// FindControl returns null for the latter.
		/// </summary>
		public void SelectControl(string controlName)
		{
			if (string.IsNullOrEmpty(controlName)) {
				Select(null);
			} else {
				Select(FindControl(controlName));
			}
		}

		#region Private methods

		/// <summary>
		/// Moves every remaining entry whose parentName matches this node into its child list, with
		/// "$this" also taking entries that have no parent, then recurses into the children. The
		/// index only advances when nothing was removed, because Remove shifts the next entry into
		/// the current slot. Entries whose parent never appears are left over and never created.
		/// </summary>
		private void AddChildren(ResxComponent component, List<ResxComponent> components)
		{
			if (components.Count == 0) {
				return;
			}

			int idx = 0;

			while(idx < components.Count) {
				ResxComponent comp = components[idx];

				if (component.name == comp.parentName || 
					component.name == "$this" && comp.parentName == null) {
					component.components.Add(comp);
					components.Remove(comp);
				} else {
					idx++;
				}
			}

			foreach(ResxComponent c in component.components) {
				AddChildren(c, components);
			}
		}

		/// <summary>
		/// Walks the tree parent before children, so FindControl can find the parent when a child
		/// is added. A failing property is skipped on its own; a component that cannot be created
		/// returns before the loop below, so its whole subtree is left out.
		/// </summary>
		private void AddComponents(ResxComponent component)
		{
			if (component.name == "$this") {
				foreach (ResxProperty prop in component.properties) {
					try {
						SetFormProperty(prop.name, prop.value);
					} catch {
					}
				}
			} else {
				try {
					AddComponent(component.parentName, component.type, component.name);
				} catch {
					return;
				}
				foreach (ResxProperty prop in component.properties) {
					try {
						SetComponentProperty(prop.name, prop.value);
					} catch {
					}
				}
			}

			foreach(ResxComponent child in component.components) {
				AddComponents(child);
			}
		}

		/// <summary>
		/// Orders each child list by ascending zOrder. Controls.Add appends and index 0 is the
		/// front in Windows Forms, so creating children in this order gives the stacking the file
		/// stored.
		/// </summary>
		private void SortComponents(ResxComponent component)
		{
			if (component.components.Count > 1) {
				component.components.Sort(delegate(ResxComponent component1, ResxComponent component2) {
					return component1.zOrder - component2.zOrder;
				});
			}

			foreach(ResxComponent c in component.components) {
				SortComponents(c);
			}
		}

		#endregion

		/// <summary>
		/// Enumerates the reader three times, then closes it. Types come first so later passes can
		/// look components up by name; parents must be known before the menu strip fix; z-order and
		/// properties come last.
		/// </summary>
		public void LoadReader(IResourceReader reader)
		{
			Hashtable hash = new Hashtable();
			List<ResxComponent> components = new List<ResxComponent>();
			string menuStripName = "";

			// First parse following items:

			// $a.Type = the controls $a context type
			// $b.Parent = parent == $this if parent is the form itself

			components.Clear();

			foreach( DictionaryEntry entry in reader ) {
				string key = entry.Key.ToString();

				// Substring(2) drops the two-character key prefix before ParseName takes the
				// component name.
				if( key.IndexOf( ".Type" ) > 0 ) { // xml.$HelloWorldLabel.Type
					string name = ParseName(key.Substring(2));

					ResxComponent component = new ResxComponent();

					component.name = name;
					component.type = entry.Value.ToString();

					// Remembers the last menu strip seen; the pass below uses it as the parent for
					// tool strip items.
					if( component.type.IndexOf( "System.Windows.Forms.MenuStrip," ) == 0 ) {
						menuStripName = name;
					}

					// The first Type entry for a name is kept and later duplicates are ignored.
					if (!hash.Contains(name)) {
						hash.Add(name, component);
						components.Add(component);
					}
				}
			}

			foreach( DictionaryEntry entry in reader ) {
				string key = entry.Key.ToString();

				if (key.IndexOf(".Parent") > 0) { // xml.$HelloWorldLabel.Parent
					string name = ParseName(key.Substring(2));

					// A parent of "$this" leaves parentName null, which AddChildren reads as a
					// direct child of the host.
					if (name == "$this") {
						continue;
					}

					string parent = entry.Value.ToString();

					// Parent equals $this if the component is in the main container.
					if (parent == "$this") {
						continue;
					}

					ResxComponent component = (ResxComponent)hash[name];
					if (component != null) {
						component.parentName = parent;
					}
				}
			}

			// MenuStrip and TooStripXXX
			// ToolStripMenuItem and ToolStripXXX

			foreach (DictionaryEntry entry in hash) {
				// Type.IsAssignableFrom(null) is false, so a tool strip type that does not resolve
				// is also moved under the menu strip.
				ResxComponent component = (ResxComponent)entry.Value;

				// Only tool strip items have no parent entry: a ToolStrip on the form keeps it, and
				// with no menu strip the items stay on the form.
				if (component.parentName == null && menuStripName != "" && component.type.IndexOf( "System.Windows.Forms.ToolStrip" ) == 0 &&
					!typeof(Control).IsAssignableFrom(Type.GetType(component.type))) {
					component.parentName = menuStripName;
				}
			}

			foreach( DictionaryEntry entry in reader ) {
				string key = entry.Key.ToString();

				// Control Z-Order

				if( key.IndexOf( ">>" ) >= 0 ) {
					// Keys containing ">>" carry metadata; only ZOrder is read here, so the Type
					// and Parent entries handled above never turn into properties.
					key = key.Remove( 0, 2 ); // Remove ">>"

					// Format name.index.Property
					string name = ParseName(key);

					if (ParseProperty(key) == "ZOrder") {
						string value = entry.Value.ToString();

						ResxComponent component = (ResxComponent)hash[name];

						int zOrder;

						// A z-order that does not parse leaves the entry's default order.
						if (Int32.TryParse(value, out zOrder)) {
							component.zOrder = zOrder;
						}
					}
				} else { // Properties
					// Any other key "name.Property" becomes a property of that component, such as
					// Text on "button1" from "button1.Text"; keys whose name had no Type entry are
					// dropped.
					string name = ParseName(key);

					// Format name.Property

					string property = ParseProperty(key);
					ResxComponent component = (ResxComponent)hash[name];

					if (component != null) {
						component.Add(new ResxProperty(property, entry.Value));
					}
				}
			}

			reader.Close();

			// The previous host is removed and disposed, so each load replaces the design rather
			// than adding to it.
			if (host != null) {
				Controls.Remove(host);
				host.Dispose();
			}

			host = null;

			// Find the host

			foreach (DictionaryEntry entry in hash) {
				ResxComponent component = (ResxComponent)entry.Value;

				if (component.name == "$this") {
					host = CreateHost(component.type);
					break;
				}
			}

			if (host == null) {
				host = new Form();
			}

			// The 5-pixel offset matches the padding ShowForm adds around the host.
			host.Left = 5;
			host.Top = 5;
			
			// A top-level Form cannot be added to another control's Controls, so TopLevel is
			// turned off first.
			if (host is Form) {
				((Form)host).TopLevel = false;
			}

			Controls.Add(host);

			InitializeControl(host);

			// A new CaptureEvents is created and subscribed on every load.
			capturedEvents = new CaptureEvents();

			capturedEvents.MouseMessageReceived += new CaptureEvents.MouseEvent(HandleCapturedMouseEvent);
			capturedEvents.KeyMessageReceived += new CaptureEvents.KeyEvent(HandleKeyEvent);

			if (this.inputHookHelper != null) {
				this.inputHookHelper.Dispose();
			}
			this.inputHookHelper = new InputHookHelper();
			this.inputHookHelper.KeyboardMessage += this.ProcessKey;
			this.inputHookHelper.MouseMessage += this.ProcessMouse;
			this.inputHookHelper.InstallHooks();

			// "$this" is the root of the tree; without it only the empty host is shown and no
			// other entry is created.
			ResxComponent c = components.Find(delegate(ResxComponent component) {
				return component.name == "$this";
			});

			if (c != null) {
				components.Remove(c);
				AddChildren(c, components);
				SortComponents(c);
				AddComponents(c);
			}

			ShowForm();

			// The freshly loaded host starts out selected, with the handles around it.
			Select(host);
		}

		#endregion

	}
}
