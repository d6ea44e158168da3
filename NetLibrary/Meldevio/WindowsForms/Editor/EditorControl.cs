/*
 * Rebuilds a form from .resx or binary resource data inside a user control and lets the user
 * select, drag and resize its controls with the mouse. LoadReader turns the resource entries into
 * a tree of ResxComponent nodes and creates the host from the root entry. It then creates each
 * child through AddComponent and applies the stored properties through the reflective SetProperty
 * overloads. Mouse messages from InputHookHelper reach ProcessMouse, which either drags the
 * clicked control or, when a tracker handle is grabbed, resizes the selected one. Both paths work
 * from a position and size snapshot taken at button down. Select attaches the eight trackers to
 * the chosen control and raises OnSelectControl; moves and resizes raise OnMoveControl and
 * OnResizeControl.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Resources.Extensions;
using System.Windows.Forms;

using Drawing = System.Drawing;

namespace Meldevio.WindowsForms.Editor
{
	class EditorControl : UserControl
	{
		/// <summary>
		/// Grid spacing in pixels used by SnapIt. A value of 1 or less turns snapping off on that
		/// axis, because MoveControl and ResizeControl snap only when the size is above 1.
		/// </summary>
		private int gridSizeX = 8;
		private int gridSizeY = 8;
		/// <summary>
		/// Global snap switch. Snapping happens only when this is true and Ctrl is not held during
		/// the mouse message.
		/// </summary>
		private bool snapToGrid = true;
		private bool showGrid = true;

		/// <summary>
		/// The form or control being edited. Every LoadReader call disposes it and replaces it.
		/// Most methods use it without a null check, so a load must happen before they are called.
		/// </summary>
		Control host = null;

		/// <summary>
		/// Non-control components created from the resources, found by their Name property in
		/// FindComponent; cleared at the start of each load.
		/// </summary>
		ArrayList components = new ArrayList();
		/// <summary>
		/// Assemblies added by LoadAssembly, searched by type name when Type.GetType cannot resolve
		/// a type; they must be loaded before the resources that need them.
		/// </summary>
		ArrayList assemblies = new ArrayList();

		/// <summary>
		/// selectControl is the control last pressed on and the one the trackers resize.
		/// moveControl is non-null only between a button down and button up outside the trackers,
		/// and only then does a mouse move drag.
		/// </summary>
		Control selectControl = null;
		Control moveControl = null;
		/// <summary>
		/// Snapshot of the selected control's location and size, taken at button down and refreshed
		/// at button up. Moves and resizes are computed from it rather than from the live bounds,
		/// so repeated mouse moves do not add up.
		/// </summary>
		Drawing.Point selectControlPos;
		Drawing.Size selectControlSize;
		/// <summary>
		/// Child index of the selected control before BringToFront lifts it for dragging; the
		/// button up puts it back at this index.
		/// </summary>
		int selectControlZOrder;
		/// <summary>
		/// Cursor position at button down, in host client coordinates; moveOffset is the cursor's
		/// distance from it during a drag.
		/// </summary>
		Drawing.Point downPos;
		Drawing.Size moveOffset;

		/// <summary>
		/// The tracker being dragged. While it is non-null, every mouse message goes to the resize
		/// branch of ProcessMouse, even after the cursor leaves the tracker.
		/// </summary>
		Tracker activeTracker = null;
		/// <summary>
		/// One tracker per TrackerKind, indexed by the enum's integer value, so every kind's value
		/// must lie between 0 and 7.
		/// </summary>
		Tracker[] trackers = new Tracker[8];

		/// <summary>
		/// When set, dragging and resizing are ignored, but clicking still selects controls.
		/// </summary>
		private bool locked = false;

		/// <summary>
		/// Last object created by AddComponent or AddComponentToForm. SetComponentProperty writes
		/// to it, and FindControl returns it for an empty name.
		/// </summary>
		System.ComponentModel.Component activeComponent = null;

		/// <summary>
		/// Control the trackers are attached to, or null when nothing is selected.
		/// </summary>
		Control selected = null;

		public event SelectControlHandler OnSelectControl;
		public event MoveControlHandler OnMoveControl;
		public event ResizeControlHandler OnResizeControl;

		/// <summary>
		/// Source of the mouse messages handled by ProcessMouse; each load replaces it and installs
		/// its hooks again.
		/// </summary>
		private InputHookHelper inputHookHelper;

		/// <summary>
		/// The eight trackers are created once, here. Select later attaches them to whichever
		/// control is chosen, so they are never recreated.
		/// </summary>
		public EditorControl()
		{
			Dock = DockStyle.None;
			BackColor = Drawing.Color.White;

			// Trackers
			foreach (TrackerKind kind in Enum.GetValues(typeof(TrackerKind)))
			{
				Tracker tracker = new Tracker(kind);
				tracker.Left = 10;
				tracker.Top = 10;
				trackers[(int)kind] = tracker;
				Controls.Add(tracker);
			}
		}

		public int GridSizeX
		{
			get
			{
				return gridSizeX;
			}
			set
			{
				gridSizeX = value;
			}
		}

		public int GridSizeY
		{
			get
			{
				return gridSizeY;
			}
			set
			{
				gridSizeY = value;
			}
		}

		public bool SnapToGrid
		{
			get
			{
				return snapToGrid;
			}
			set
			{
				snapToGrid = value;
			}
		}

		public bool ShowGrid
		{
			get
			{
				return showGrid;
			}
			set
			{
				showGrid = value;
			}
		}

		public bool Locked
		{
			get
			{
				return locked;
			}
			set
			{
				locked = value;
			}
		}

		/// <summary>
		/// Starts from the parent, not the control itself, and returns the nearest enclosing
		/// TabPage, or null when there is none or the control is null.
		/// </summary>
		private TabPage GetTabPage(Control control)
		{
			if (control == null)
				return null;
			control = control.Parent;
			while (control != null)
			{
				if (control is TabPage)
					return (TabPage)control;
				control = control.Parent;
			}
			return null;
		}

		/// <summary>
		/// Trackers are hidden during a move or resize so they are not drawn at stale positions;
		/// ShowTrackers brings them back.
		/// </summary>
		private void HideTrackers()
		{
			for (int i = 0; i < trackers.Length; i++)
				trackers[i].Visible = false;
		}

		/// <summary>
		/// BringToFront keeps each handle above the client control, and UpdatePosition places it
		/// around that control's current bounds.
		/// </summary>
		private void ShowTrackers()
		{
			for (int i = 0; i < trackers.Length; i++)
			{
				Tracker tracker = trackers[i];
				tracker.Visible = true;
				tracker.BringToFront();
				tracker.UpdatePosition();
			}
		}

		/// <summary>
		/// The enclosing TabControl is switched first to the page holding the control, so a control
		/// on a hidden tab is shown before trackers are placed on it. With null, the trackers are
		/// hidden and pointed at the host.
		/// </summary>
		private void Select(Control control)
		{
			TabPage tabPage = GetTabPage(control);
			if (tabPage != null && tabPage.Parent is TabControl)
				((TabControl)tabPage.Parent).SelectedTab = tabPage;

			selected = control;
			for (int i = 0; i < trackers.Length; i++)
			{
				Tracker tracker = trackers[i];
				if (selected != null)
				{
					tracker.ClientControl = control;
					tracker.Visible = true;
					tracker.BringToFront();
					tracker.UpdatePosition();
				}
				else
				{
					tracker.ClientControl = host;
					tracker.Visible = false;
				}
			}
			Invalidate();

			if (OnSelectControl != null)
				OnSelectControl(control);
		}

		/// <summary>
		/// The drag offset is snapped, not the final position, so a control that starts off the
		/// grid keeps its offset. At X 13 with grid 8, a drag of 11 snaps to 8 and the control
		/// lands at 21.
		/// </summary>
		private void MoveControl(Control control, bool useSnapToGrid)
		{
			if (useSnapToGrid && SnapToGrid)
			{
				if (GridSizeX > 1)
					moveOffset.Width = SnapIt(moveOffset.Width, GridSizeX);
				if (GridSizeY > 1)
					moveOffset.Height = SnapIt(moveOffset.Height, GridSizeY);
			}
			control.Location = new Drawing.Point(selectControlPos.X + moveOffset.Width, selectControlPos.Y + moveOffset.Height);
			ControlMoved(control);
		}

		private void ControlMoved(Control control)
		{
			Invalidate();

			if (OnMoveControl != null)
				OnMoveControl(control);
		}

		/// <summary>
		/// Rounds value to the nearest multiple of gridSize, with exact halves rounding toward
		/// zero. With grid 8: 13 gives steps 1 and residual 5 &gt; 4, so 16. 12 gives residual 4,
		/// so 8. -13 gives steps -1 and residual -5 &lt; -4, so -16. gridSize must not be zero.
		/// </summary>
		private int SnapIt(int value, int gridSize)
		{
			if (value == 0)
				return 0;
			int steps = value / gridSize;
			int residual = value % gridSize;
			int result = gridSize * steps;
			if (residual > gridSize / 2)
				result += gridSize;
			else if (residual < -gridSize / 2)
				result -= gridSize;
			return result;
		}

		/// <summary>
		/// pos is the cursor in host client coordinates. Left and top edges keep the opposite edge
		/// fixed by taking the size from the snapshot. With X 40, width 100 and pos.X 24, the Left
		/// tracker gives left 24 and width 40 - 24 + 100 = 116, so the right edge stays at 140.
		/// </summary>
		private void ResizeControl(Control control, Tracker tracker, Drawing.Point pos, bool useSnapToGrid)
		{
			if (useSnapToGrid && SnapToGrid)
			{
				if (GridSizeX > 1)
					pos.X = SnapIt(pos.X, GridSizeX);
				if (GridSizeY > 1)
					pos.Y = SnapIt(pos.Y, GridSizeY);
			}

			switch (tracker.Kind)
			{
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
				// The right edge follows the cursor: with X 40 and pos.X 200 the width becomes
				// 160.
				control.Width = pos.X - selectControlPos.X;
				control.Height = selectControlPos.Y - pos.Y + selectControlSize.Height;
				break;
			case TrackerKind.Right:
				// For a Form, the frame width (Width minus ClientSize.Width) is added, so the
				// client area rather than the outer frame reaches the cursor.
				if (control is Form)
					control.Width = pos.X - selectControlPos.X + control.Width - control.ClientSize.Width;
				else
					control.Width = pos.X - selectControlPos.X;
				break;
			case TrackerKind.RightBottom:
				if (control is Form)
				{
					control.Width = pos.X - selectControlPos.X + control.Width - control.ClientSize.Width;
					control.Height = pos.Y - selectControlPos.Y + control.Height - control.ClientSize.Height;
				}
				else
				{
					control.Width = pos.X - selectControlPos.X;
					control.Height = pos.Y - selectControlPos.Y;
				}
				break;
			case TrackerKind.Bottom:
				if (control is Form)
					control.Height = pos.Y - selectControlPos.Y + control.Height - control.ClientSize.Height;
				else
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
		/// When the host form is resized, SetSize also resizes this editor so the form stays inside
		/// it.
		/// </summary>
		private void ControlResized(Control control)
		{
			Invalidate();

			if (OnResizeControl != null)
				OnResizeControl(control);

			if (control is Form)
				SetSize();
		}

		/// <summary>
		/// Unpacks client coordinates from LParam: the low 16 bits are x and the high 16 bits y.
		/// Each is cast through Int16, so points left of or above the control come out negative.
		/// The point then moves from control client space into host client space.
		/// </summary>
		private Drawing.Point GetPoint(System.Windows.Forms.Message message, Control control)
		{
			int x = (Int16)message.LParam;
			int y = (Int16)((int)message.LParam >> 16);
			Drawing.Point p = control.PointToScreen(new Drawing.Point(x, y));
			return host.PointToClient(p);
		}

		/// <summary>
		/// pos is in container client coordinates. The first visible child whose bounds hold the
		/// point is searched again with the point shifted by that child's Left and Top, so the
		/// deepest match is returned. Returns null when no child matches.
		/// </summary>
		private Control FindControlAtPoint(Control container, Drawing.Point pos)
		{
			foreach (Control control in container.Controls)
			{
				if (!control.Visible)
					continue;
				// Check if our control contains the point.
				// If so then do recursive call to check next level down (i.e. see if any child controls contain it).
				if (control.Bounds.Contains(pos))
				{
					Control child = FindControlAtPoint(control, new Drawing.Point(pos.X - control.Left, pos.Y - control.Top));
					if (child == null)
						return control;
					else
						return child;
				}
			}
			return null;
		}

		/// <summary>
		/// pos must lie within form's bounds; the form itself is the result when no child holds the
		/// point.
		/// </summary>
		private Control FindControlAtCursor(Control form, Drawing.Point pos)
		{
			// is form visible & is the cursor position within the bounds of the form.
			if (!form.Bounds.Contains(pos))
				return null;

			Control res = FindControlAtPoint(form, pos);
			// if we find no controls at all on the form, return the form itself.
			if (res == null)
				return form;
			return res;
		}

		/// <summary>
		/// Returns null when the screen point is outside form's client area. Otherwise it asks each
		/// control in turn for its child under the point, skipping invisible and transparent
		/// children, until none is found; the last control reached is the deepest one.
		/// </summary>
		private Control FindControlAtScreenPosition(Control form, Drawing.Point p)
		{
			if (!form.RectangleToScreen(form.ClientRectangle).Contains(p))
				return null;

			Control control = form;
			Control parentControl = null;
			while (control != null)
			{
				parentControl = control;
				control = control.GetChildAtPoint(control.PointToClient(p), GetChildAtPointSkip.Invisible | GetChildAtPointSkip.Transparent);
			}
			return parentControl;
		}

		private void ProcessKey(object sender, KeyboardMessageEventArgs e)
		{
			if (Locked)
				return;
		}

		/// <summary>
		/// The hook point is taken as screen coordinates and only converted into host client space.
		/// </summary>
		private Drawing.Point GetPoint(HookPoint hookPoint, Control control)
		{
			Drawing.Point p = new Drawing.Point(hookPoint.x, hookPoint.y);
			return host.PointToClient(p);
		}

		/// <summary>
		/// Handles every hooked mouse message. Tracker messages, and all messages while a tracker
		/// is being dragged, resize the selected control. Other messages select, drag and drop the
		/// control under the cursor. Any exception during handling is discarded.
		/// </summary>
		private void ProcessMouse(object sender, MouseMessageEventArgs e)
		{
			try
			{
				// A point from a message that names a control is relative to that control and is
				// made screen-relative. Otherwise it is already a screen point, and the deepest
				// control under it within this editor is looked up.
				Drawing.Point p = new Drawing.Point(e.Point.x, e.Point.y);

				Control control = e.Control;
				if (control != null)
					p = control.PointToScreen(p);
				else
					control = FindControlAtScreenPosition(this, p);
				if (control == null)
					return;

				// Fails, for example, with ContentPage
				if (control.Parent == null)
					return;

				// Holding Ctrl moves and resizes freely
				bool useSnapToGrid = (inputHookHelper.GetKeyStates() & MK.CONTROL) == 0;

				if (control is Tracker || activeTracker != null)
				{
					if (Locked)
						return;

					if (e.MessageType == MouseMessage.LButtonDown)
					{
						if (control is Tracker)
							activeTracker = control as Tracker;
					}
					else if (e.MessageType == MouseMessage.MouseMove)
					{
						Drawing.Point pos = GetPoint(e.Point, control);
						// Resizing needs the left button still held and a control already chosen
						// by an earlier button down.
						if ((e.WParam & MK.LBUTTON) != 0)
							if (selectControl != null)
							{
								// Hide trackers, because ControlResized will call SetSize(), which will call setSize() & the trackers don't get relocated until the selectControlResize is completed
								HideTrackers();
								ResizeControl(selectControl, activeTracker, pos, useSnapToGrid);
							}
					}
					else if (e.MessageType == MouseMessage.LButtonUp)
					{
						if (selectControl != null)
						{
							// Writing the new bounds into the snapshot makes the next drag or
							// resize start from them.
							selectControlPos = selectControl.Location;
							selectControlSize = selectControl.Size;
						}
						ShowTrackers();
						activeTracker = null;
					}
				}
				else
				{
					// Selection works even when Locked, since only the move and drop branches
					// check it. The child index is recorded before BringToFront so the button up
					// can restore it.
					if (e.MessageType == MouseMessage.LButtonDown)
					{
						Drawing.Point pos = GetPoint(e.Point, control);
						moveControl = control;
						selectControl = control;
						selectControlPos = control.Location;
						selectControlSize = control.Size;
						downPos = pos;
						selectControlZOrder = control.Parent.Controls.GetChildIndex(selectControl);
						selectControl.BringToFront();
						Select(control);
						Focus();
					}
					else if (!Locked &&
					e.MessageType == MouseMessage.MouseMove)
					{
						Drawing.Point pos = GetPoint(e.Point, control);
						// A drag starts only once the cursor leaves the exact button-down point,
						// so a plain click never moves the control.
						if (moveControl != null && (pos.X != downPos.X || pos.Y != downPos.Y))
						{
							moveOffset.Width = pos.X - downPos.X;
							moveOffset.Height = pos.Y - downPos.Y;
							HideTrackers();
							MoveControl(selectControl, useSnapToGrid);
						}
					}
					else if (!Locked &&
					e.MessageType == MouseMessage.LButtonUp)
					{
						// Restore z order. Fixes win xp issues with tight groupboxes etc.
						if (selectControl != null)
							selectControl.Parent.Controls.SetChildIndex(selectControl, selectControlZOrder);
						// The dropped position becomes the new snapshot for the next drag or
						// resize.
						selectControlPos = control.Location;
						selectControlSize = control.Size;

						ShowTrackers();
						moveControl = null;
					}
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Forces the control enabled. AddComponent calls this before LoadReader applies the stored
		/// properties, so a stored Enabled value still takes effect afterwards.
		/// </summary>
		private void InitializeControl(Control control)
		{
			control.Enabled = true;
		}

		/// <summary>
		/// Resolves the type with Type.GetType alone and always adds a control directly to the
		/// host. An unresolved type becomes an UnknownControl. A component is registered for
		/// FindComponent only when it has a string Name property; without one it still becomes the
		/// active component but cannot be found by name.
		/// </summary>
		public void AddComponentToForm(string typeName, string name)
		{
			object obj = null;

			// Try to find the base type
			Type type = Type.GetType(typeName);

			// If not found then use unknown
			if (type == null)
				obj = new UnknownControl(typeName);
			// Otherwise create object from type
			else
				obj = Activator.CreateInstance(type);

			// If it is a control the first
			if (obj is Control)
			{
				Control control = (Control)obj;
				activeComponent = control;
				control.Name = name;
				host.Controls.Add(control);
			}
			// Otherwise if it a component then check if it is a control container
			else if (obj is System.ComponentModel.Component)
			{
				activeComponent = (System.ComponentModel.Component)obj;
				PropertyInfo propertyInfo = activeComponent.GetType().GetProperty("Name");
				if (propertyInfo != null && propertyInfo.PropertyType.Equals(typeof(string)))
				{
					propertyInfo.SetValue(activeComponent, name, null);
					components.Add(activeComponent);
				}
			}
		}


		/// <summary>
		/// When Type.GetType fails, only the part of typeName before the first comma is looked up
		/// in each loaded assembly, in loading order, and the first match wins. An unresolved type
		/// gives a plain Form; the result is always named HostControl.
		/// </summary>
		public Control CreateHost(string typeName)
		{
			Control form = null;
			Type type = Type.GetType(typeName);

			// dialogs etc. are located in separate assemblies and must be loaded before they can be found
			if (type == null)
			{
				string[] fullName = typeName.Split(',');
				foreach (Assembly asm in assemblies)
				{
					type = asm.GetType(fullName[0]);
					if (type != null)
						break;
				}
			}

			if (type == null)
				form = new Form();
			else
				form = Activator.CreateInstance(type) as Control;
			form.Name = "HostControl";
			return form;
		}

		/// <summary>
		/// Resolves the type as CreateHost does and makes the new object the active component for
		/// the property calls that follow. A control goes to the named parent, or to the host when
		/// the name is empty or FindControl finds nothing, so the parent must already exist for the
		/// control to nest under it.
		/// </summary>
		public void AddComponent(string parentName, string typeName, string name)
		{
			object obj = null;

			// Try to find the base type
			Type type = Type.GetType(typeName);

			// dialogs etc. are located in separate assemblies and must be loaded before they can be found
			if (type == null)
			{
				string[] fullName = typeName.Split(',');
				foreach (Assembly asm in assemblies)
				{
					type = asm.GetType(fullName[0]);
					if (type != null)
						break;
				}
			}

			// If not found then use unknown
			if (type == null)
				obj = new UnknownControl(typeName);
			// Otherwise create object from type
			else
				obj = Activator.CreateInstance(type);

			// If it is a control the first
			if (obj is Control)
			{
				Control control = (Control)obj;
				activeComponent = control;
				control.Name = name;
				Control parent = null;
				if (parentName == null || parentName == "")
					parent = host;
				else
				{
					parent = FindControl(parentName);
					if (parent == null)
						parent = host;
				}
				parent.Controls.Add(control);
				InitializeControl(control);
			}
			// Otherwise if it a component then check if it is a control container
			else if (obj is System.ComponentModel.Component)
			{
				activeComponent = (System.ComponentModel.Component)obj;
				PropertyInfo propertyInfo = activeComponent.GetType().GetProperty("Name");
				if (propertyInfo != null && propertyInfo.PropertyType.Equals(typeof(string)))
				{
					propertyInfo.SetValue(activeComponent, name, null);
					components.Add(activeComponent);
				}
			}
		}

		/// <summary>
		/// Searches the registered components linearly, reading each Name property through
		/// reflection. The first match wins, and the result is null when none match; controls are
		/// not in this list.
		/// </summary>
		public System.ComponentModel.Component FindComponent(string name)
		{
			for (int i = 0; i < components.Count; i++)
			{
				System.ComponentModel.Component component = (System.ComponentModel.Component)components[i];
				PropertyInfo propertyInfo = component.GetType().GetProperty("Name");
				if (propertyInfo != null)
				{
					string componentName = (string)propertyInfo.GetValue(component, null);
					if (name == componentName)
						return component;
				}
			}
			return null;
		}


		/// <summary>
		/// A dotted name such as panel.Prop finds the first control named panel anywhere under the
		/// host and returns the control held in its Prop property. This reaches controls that are
		/// exposed only as properties. Only the first dot splits the name, and an empty name
		/// returns the active component if it is a control.
		/// </summary>
		public Control FindControl(string name)
		{
			if (name != "")
			{
				int i = name.IndexOf('.');
				if (i >= 0)
				{
					string controlName = name.Substring(0, i);
					string propertyName = name.Remove(0, i+1);
					Control[] controls = host.Controls.Find(controlName, true);
					if (controls.Length != 0)
					{
						Control control = controls[0];
						PropertyInfo propertyInfo = control.GetType().GetProperty(propertyName);
						if (propertyInfo != null)
						{
							object val = propertyInfo.GetValue(control, null);
							if (val is Control)
								return (Control)val;
						}
					}
				}
				else
				{
					Control[] controls = host.Controls.Find(name, true);
					if (controls.Length != 0)
						return controls[0];
				}
				return null;
			}

			if (activeComponent is Control)
				return (Control)activeComponent;

			return null;
		}

		/// <summary>
		/// Puts value at index, first padding the collection with empty strings; an index of -1
		/// means 0. With one item and index 3, three fillers are added so the count is 4, and then
		/// item 3 is replaced.
		/// </summary>
		private void ProcessListBoxItem(ListBox.ObjectCollection collection, string value, int index)
		{
			if (index == -1)
				index = 0;
			while (collection.Count < index + 1)
				collection.Add("");
			collection[index] = value;
		}

		/// <summary>
		/// Same padding rule as the list box case.
		/// </summary>
		private void ProcessComboBoxItem(ComboBox.ObjectCollection collection, string value, int index)
		{
			if (index == -1)
				index = 0;
			while (collection.Count < index + 1)
				collection.Add("");
			collection[index] = value;
		}

		/// <summary>
		/// Same padding rule, with empty tree nodes as fillers.
		/// </summary>
		private void ProcessTreeNode(TreeNodeCollection collection, TreeNode value, int index)
		{
			if (index == -1)
				index = 0;
			while (collection.Count < index + 1)
				collection.Add(new TreeNode());
			collection[index] = value;
		}

		/// <summary>
		/// Same padding rule, with empty groups as fillers.
		/// </summary>
		private void ProcessListViewGroup(ListViewGroupCollection collection, ListViewGroup value, int index)
		{
			if (index == -1)
				index = 0;
			while (collection.Count < index + 1)
				collection.Add(new ListViewGroup());
			collection[index] = value;
		}

		/// <summary>
		/// Same padding rule, with empty list view items as fillers.
		/// </summary>
		private void ProcessListViewItem(ListView.ListViewItemCollection collection, ListViewItem value, int index)
		{
			if (index == -1)
				index = 0;
			while (collection.Count < index + 1)
				collection.Add(new ListViewItem());
			collection[index] = value;
		}

		/// <summary>
		/// Targets the object made by the latest AddComponent call, so it must follow that call.
		/// </summary>
		public void SetComponentProperty(string propertyName, object value)
		{
			SetProperty(activeComponent, propertyName, value);
		}

		public void SetFormProperty(string propertyName, object value)
		{
			SetProperty(host, propertyName, value);
		}

		/// <summary>
		/// Splits at the first dot, so button1.Font.Size sets Font.Size on button1. The context
		/// must contain a dot; otherwise the Substring start lies past the end and throws.
		/// </summary>
		public void SetContextProperty(string context, object value)
		{
			string[] parts = context.Split('.');
			string componentName = parts[0];
			string propertyName = context.Substring(componentName.Length + 1, context.Length - componentName.Length - 1);

			SetProperty(componentName, propertyName, value);
		}

		/// <summary>
		/// A null, empty or $this name addresses the host. Other names are searched first among all
		/// controls under the host, then among registered components. An unknown name leaves
		/// component null and nothing is set.
		/// </summary>
		public void SetProperty(string componentName, string propertyName, object value)
		{
			System.ComponentModel.Component component;

			if (componentName != null && componentName != "" && componentName != "$this")
			{
				Control[] controls = host.Controls.Find(componentName, true);
				if (controls.Length != 0)
					component = controls[0];
				else
					component = FindComponent(componentName);
			}
			else
				component = host;

			SetProperty(component, propertyName, value);
		}

		/// <summary>
		/// Follows the dotted path through property getters and stops silently at a missing
		/// property or a null value. If the last segment is not a property but ends in digits, the
		/// digits become an index and the rest the property name, so Items2 means Items at index 2.
		/// List box, combo box, tree and list view collections receive the value at that index;
		/// other properties are assigned directly.
		/// </summary>
		public void SetProperty(System.ComponentModel.Component component, string propertyName, object value)
		{
			if (component == null)
				return;

			string[] properties = propertyName.Split('.');

			int index = -1;
			object val = component;
			PropertyInfo propertyInfo;
			int i = 0;
			for (; i < properties.Length - 1; i++)
			{
				propertyInfo = val.GetType().GetProperty(properties[i]);
				if (propertyInfo == null)
					return;
				val = propertyInfo.GetValue(val, null);
				if (val == null)
					return;
			}

			propertyInfo = val.GetType().GetProperty(properties[i]);
			if (propertyInfo == null)
			{
				if (Char.IsDigit(properties[i][properties[i].Length - 1]))
				{
					string p = properties[i];
					while (Char.IsDigit(p[p.Length - 1]))
						p = p.Remove(p.Length - 1, 1);
					// For Items12, the loop strips the name to Items, and the substring from
					// position 5 gives the index 12.
					index = System.Convert.ToInt32(properties[i].Substring(p.Length, properties[i].Length - p.Length), 10);
					propertyInfo = val.GetType().GetProperty(p);
					if (propertyInfo == null)
						return;
				}
				else
					return;
			}

			if (propertyInfo.PropertyType.Equals(typeof(ListBox.ObjectCollection)) && value is string)
				ProcessListBoxItem((ListBox.ObjectCollection)propertyInfo.GetValue(val, null), (string)value, index);
			else if (propertyInfo.PropertyType.Equals(typeof(ComboBox.ObjectCollection)) && value is string)
				ProcessComboBoxItem((ComboBox.ObjectCollection)propertyInfo.GetValue(val, null), (string)value, index);
			else if (propertyInfo.PropertyType.Equals(typeof(TreeNodeCollection)) && value is TreeNode)
				ProcessTreeNode((TreeNodeCollection)propertyInfo.GetValue(val, null), (TreeNode)value, index);
			else if (propertyInfo.PropertyType.Equals(typeof(ListViewGroupCollection)) && value is ListViewGroup)
				ProcessListViewGroup((ListViewGroupCollection)propertyInfo.GetValue(val, null), (ListViewGroup)value, index);
			else if (propertyInfo.PropertyType.Equals(typeof(ListView.ListViewItemCollection)) && value is ListViewItem)
				ProcessListViewItem((ListView.ListViewItemCollection)propertyInfo.GetValue(val, null), (ListViewItem)value, index);
			else
			{
				// A string assigned to a char property supplies its first character; an empty
				// string throws here.
				if (propertyInfo.PropertyType == typeof(char) && value is string)
					value = ((string)value)[0];
				propertyInfo.SetValue(val, value, null);
			}
		}

		/// <summary>
		/// button1.Text gives button1, and a.b.c gives a.
		/// </summary>
		string ParseName(string value)
		{
			int i = value.IndexOf('.');
			// A name without a dot names no property
			return i < 0 ? value : value.Substring(0, i);
		}

		/// <summary>
		/// Returns everything after the first dot, so a.b.c gives b.c. Without a dot IndexOf
		/// returns -1, so the whole string comes back.
		/// </summary>
		string ParseProperty(string value)
		{
			int i = value.IndexOf('.');
			return value.Substring(i+1);
		}

		/// <summary>
		/// The host sits at (5, 5), so adding 10 leaves a 5 pixel margin on every side.
		/// </summary>
		private void SetSize()
		{
			Width = host.Width + 10;
			Height = host.Height + 10;
		}

		public void ShowForm()
		{
			SetSize();
			host.Show();
		}

		/// <summary>
		/// Fills a collection property by calling a method on it that takes an array of components
		/// found by name. The element type comes from itemType, then itemType qualified with the
		/// first item's assembly name, else ToolStripItem for tool strip items, else the first
		/// item's runtime type. The method must accept exactly that array type, and names that
		/// resolve to nothing leave null entries.
		/// </summary>
		public void SetCollection(string componentName, string propertyName, string methodName, string itemType, string[] itemNames)
		{
			if (itemNames == null || itemNames.Length == 0)
				return;

			System.ComponentModel.Component sourceComponent = FindControl(componentName);
			if (sourceComponent == null)
				sourceComponent = FindComponent(componentName);
			if (sourceComponent == null)
				return;

			PropertyInfo propertyInfo = sourceComponent.GetType().GetProperty(propertyName);
			if (propertyInfo == null)
				return;

			object sourceObject = propertyInfo.GetValue(sourceComponent, null);
			if (sourceObject == null)
				return;

			System.ComponentModel.Component firstComponent = FindComponent(itemNames[0]);
			if (firstComponent == null)
				return;

			Type itemTypeObject = null;
			if (itemType != null && itemType != "")
			{
				itemTypeObject = Type.GetType(itemType);
				if (itemTypeObject == null)
				{
					itemType = itemType + ", " + firstComponent.GetType().Assembly.FullName;
					itemTypeObject = Type.GetType(itemType);
				}
			}
			if (itemTypeObject == null)
			{
				if (firstComponent is ToolStripItem)
					itemTypeObject = typeof(ToolStripItem);
				else
					itemTypeObject = firstComponent.GetType();
			}

			// The cast to object[] relies on array covariance and holds only for reference element
			// types.
			object[] argument = (object[])Array.CreateInstance(itemTypeObject, itemNames.Length);
			MethodInfo method = sourceObject.GetType().GetMethod(methodName, new Type[] {argument.GetType()});
			if (method == null)
				return;

			for (int i = 0; i < itemNames.Length; i++)
				argument[i] = FindComponent(itemNames[i]);

			method.Invoke(sourceObject, new object[] {argument});
		}

		/// <summary>
		/// Loaded assemblies serve only as a fallback for type names that Type.GetType cannot
		/// resolve.
		/// </summary>
		public void LoadAssembly(string fileName)
		{
			Assembly asm = Assembly.LoadFrom(fileName);
			if (asm != null)
				assemblies.Add(asm);
		}

		/// <summary>
		/// The file stream is disposed after LoadReader has consumed and closed the reader.
		/// </summary>
		public void LoadResx(string fileName)
		{
			using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
				LoadResx(stream);
		}

		public void LoadResx(Stream stream)
		{
			var resxReader = new ResXResourceReader(stream);
			LoadReader(resxReader);
		}

		public void LoadResources(string fileName)
		{
			using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
				LoadResources(stream);
		}

		public void LoadResources(Stream stream)
		{
			var resourceReader = new DeserializingResourceReader(stream);
			LoadReader(resourceReader);
		}

		/// <summary>
		/// A null or empty name clears the selection and hides the trackers.
		/// </summary>
		public void SelectControl(string controlName)
		{
			if (string.IsNullOrEmpty(controlName))
			{
				Select(null);
				return;
			}

			Select(FindControl(controlName));
		}

		
		/// <summary>
		/// Moves every entry whose parent is component out of the flat list into component's
		/// children, with parentless entries going to the root, then recurses into those children.
		/// The index advances only when nothing is removed, so no entry is skipped. Entries whose
		/// parent never appears stay in the list and are never created.
		/// </summary>
		private void AddChildren(ResxComponent component, List<ResxComponent> components)
		{
			if (components.Count == 0)
				return;

			int i = 0;
			while (i < components.Count)
			{
				var c = components[i];
				if (component.name == c.parentName || (component.name == "$this" && c.parentName == null))
				{
					component.components.Add(c);
					components.Remove(c);
				}
				else
					++i;
			}
			foreach (var c in component.components)
				AddChildren(c, components);
		}

		/// <summary>
		/// Creates the tree depth first, parents before children, which lets AddComponent find each
		/// parent by name. Root properties go to the host. If creating a component throws, its
		/// properties and its whole subtree are skipped; a failing property is skipped on its own.
		/// </summary>
		private void AddComponents(ResxComponent component)
		{
			if (component.name == "$this")
			{
				foreach (var p in component.properties)
				{
					try
					{
						SetFormProperty(p.name, p.value);
					}
					catch
					{
					}
				}
			}
			else
			{
				try
				{
					AddComponent(component.parentName, component.type, component.name);
				}
				catch
				{
					return;
				}

				foreach (var p in component.properties)
				{
					try
					{
						SetComponentProperty(p.name, p.value);
					}
					catch
					{
					}
				}
			}
			foreach (var c in component.components)
				AddComponents(c);
		}

		/// <summary>
		/// Orders siblings by ascending ZOrder at every level, and AddComponents adds them in that
		/// order.
		/// </summary>
		private void SortComponents(ResxComponent component)
		{
			if (component.components.Count > 1)
				component.components.Sort((ResxComponent component1, ResxComponent component2) => component1.zOrder - component2.zOrder);
			foreach (var c in component.components)
				SortComponents(c);
		}

		/// <summary>
		/// Rebuilds the edited form from a reader in stages. It enumerates the reader three times,
		/// for types, then parents, then properties, so the reader must allow repeated enumeration.
		/// It then closes the reader, replaces the host, reinstalls the hooks, builds the component
		/// tree, shows the host and selects it.
		/// </summary>
		public void LoadReader(IResourceReader reader)
		{
			// components maps names to entries for lookup, and list keeps them in reading order
			// for building the tree; the field of the same name is a separate collection.
			var components = new Hashtable();
			var list = new List<ResxComponent>();
			string mainMenuName = "";

			list.Clear();
			this.components.Clear();
			// First read all components
			foreach (DictionaryEntry de in reader)
			{
				string entryName = de.Key.ToString();
				if (entryName.IndexOf(".Type") > 0)
				{
					// A key such as >>button1.Type loses its first two characters and yields
					// button1. The first Type entry for a name wins.
					string componentName = ParseName(entryName.Substring(2));
					ResxComponent component = new ResxComponent();
					component.name = componentName;
					component.type = de.Value.ToString();
					// Add an assembly version if the type has none
					if (component.type.IndexOf("Version=") == -1)
						component.type += ", Version=4.0.0.0";
					// Remember the menu strip, tool strips without a parent are placed on it
					if (component.type.IndexOf("System.Windows.Forms.MenuStrip,") == 0)
						mainMenuName = componentName;
					if (!components.Contains(componentName))
					{
						components.Add(componentName, component);
						list.Add(component);
					}
				}
			}

			// Then read parents
			foreach (DictionaryEntry de in reader)
			{
				string entryName = de.Key.ToString();
				if (entryName.IndexOf(".Parent") > 0)
				{
					string componentName = ParseName(entryName.Substring(2));
					// Parent of a form is a container, no need to set it
					if (componentName == "$this")
						continue;
					string parentName = de.Value.ToString();
					// Parent of a child of a form is still form's container
					if (parentName == "$this")
						continue;
					ResxComponent component = (ResxComponent)components[componentName];
					if (component != null)
						component.parentName = parentName;
				}
			}

			// Tool strip items have no parent entry; controls such as a ToolStrip on the form keep
			// theirs, and with no menu strip the items stay on the form
			foreach (DictionaryEntry de in components)
			{
				ResxComponent component = (ResxComponent)de.Value;
				// Type.GetType returns null for a type it cannot resolve, and
				// IsAssignableFrom(null) is false, so such tool strip types count as non-controls
				// and also move onto the menu strip.
				if (component.parentName == null && mainMenuName != "" && component.type.IndexOf("System.Windows.Forms.ToolStrip") == 0
					&& !typeof(Control).IsAssignableFrom(Type.GetType(component.type)))
					component.parentName = mainMenuName;
			}

			// Then read properties
			foreach (DictionaryEntry de in reader)
			{
				string entryName = de.Key.ToString();
				// Keys containing >> are read only for ZOrder. Other keys have the form
				// name.Property and are stored as properties of a known component.
				if (entryName.IndexOf(">>") >= 0)
				{
					entryName = entryName.Remove(0, 2);

					// Read zOrder
					string componentName = ParseName(entryName);
					if (ParseProperty(entryName) == "ZOrder")
					{
						string zOrderString = de.Value.ToString();
						ResxComponent component = (ResxComponent)components[componentName];
						int zOrder;
						if (int.TryParse(zOrderString, out zOrder))
							component.zOrder = zOrder;
					}
				}
				else
				{
					string componentName = ParseName(entryName);
					string propertyName = ParseProperty(entryName);
					ResxComponent component = (ResxComponent)components[componentName];
					if (component != null)
						component.Add(new ResxProperty(propertyName, de.Value));
				}
			}
			// The reader is closed here, so the caller cannot enumerate it again.
			reader.Close();

			if (host != null)
			{
				// The previous host is removed and disposed before the new one is built.
				Controls.Remove(host);
				host.Dispose();
			}
			host = null;
			foreach (DictionaryEntry de in components)
			{
				ResxComponent component = (ResxComponent)de.Value;
				if (component.name == "$this")
				{
					host = CreateHost(component.type);
					break;
				}
			}
			if (host == null)
				host = new Form();
			host.Left = 5;
			host.Top = 5;
			// A Form must stop being top level before it can be added as a child control.
			if (host is Form)
				((Form)host).TopLevel = false;

			Controls.Add(host);
			InitializeControl(host);

			// The old helper is disposed before a new one installs its hooks, so only one set of
			// hooks feeds ProcessMouse.
			if (inputHookHelper != null)
				inputHookHelper.Dispose();
			inputHookHelper = new InputHookHelper();
			inputHookHelper.MouseMessage += new EventHandler<MouseMessageEventArgs>(ProcessMouse);
			inputHookHelper.InstallHooks();

			// The root is taken out of the flat list before AddChildren so it is not attached to
			// itself.
			ResxComponent root = list.Find((ResxComponent component) => component.name == "$this");
			if (root != null)
			{
				list.Remove(root);
				AddChildren(root, list);
				SortComponents(root);
				AddComponents(root);
			}

			ShowForm();

			// Selecting the host attaches the trackers to it and raises OnSelectControl.
			Select(host);
		}
	}
}
