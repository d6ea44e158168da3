using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;
using System.Reflection;
using System.ComponentModel;
using System.IO;
using System.Collections.Generic;
using Assembly = System.Reflection.Assembly;

namespace Meldevio.WindowsForms.Editor
{
	/// <summary>
	/// Dynamically builds a Windows Form from resources.
	/// </summary>
	internal class EditorControl : UserControl
	{
		#region Private implementation

		private Control host = null;						// Windows form being built
		private int gridSizeX = 8, gridSizeY = 8;			// Grid size in pixels
		private bool snapToGrid = true;						// Grid is used
		private bool showGrid = true;						// Grid lines are shown
		private Control selectControl = null;				// Control that is being moved/resized
		private Control moveControl = null;					// Control that is being moved (may be selectControl)
		private Tracker activeTracker = null;				// Track for resizing
		private Point selectControlPos;						// Position in dialog coordinates where selectControl was before move/resize
		private Size selectControlSize;						// Size where selectControl was before move/resize
		private int selectControlZOrder;					// Z-Order of selectControl
		private Point downPos;								// Position in screen coordinates where left mouse button was pressed down
		private Size moveOffset;							// Active position in screen coordinates of mouse when moving control
		private ArrayList components = new ArrayList();		// Components contained
		private ArrayList assemblies = new ArrayList();     // Assemblies contained
		private bool locked;								// Form has been locked to prevet editing
		private System.ComponentModel.Component activeComponent = null; // Component that is being handled
		private Control selected = null;					// Selected control
		private Tracker[] trackers = new Tracker[8];		// Trackes
		#endregion

		#region Events

		// Handler
		public delegate void SelectControlHandler(Control control);
		public event SelectControlHandler OnSelectControl;

		// Handler
		public delegate void MoveControlHandler(Control control);
		public event MoveControlHandler OnMoveControl;

		// Handler
		public delegate void ResizeControlHandler(Control control);
		public event ResizeControlHandler OnResizeControl;

		#endregion

		#region Events for trapping keyboard & mouse activities
		
		private CaptureEvents capturedEvents;
		private InputHookHelper inputHookHelper;

		#endregion

		#region Construction and destruction

		public EditorControl()
		{
			Dock = DockStyle.None;
			BackColor = Color.White;

			foreach (TrackerKind part in Enum.GetValues(typeof(TrackerKind)))
			{
				Tracker tracker = new Tracker(part);
				tracker.Left = 10;
				tracker.Top = 10;
				trackers[(int)part] = tracker;
				Controls.Add(tracker);
			}
		}
		#endregion

		#region Properties

		/// <summary>
		/// Horizontal grid size
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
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

		/// <summary>
		/// Vertical grid size.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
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

		/// <summary>
		/// Snap to grid during resizing and moving.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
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

		/// <summary>
		/// Show grid lines (unused at the moment).
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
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

		/// <summary>
		/// Form has been locked to prevent editing.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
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
		
		#endregion

		#region Internal logic

		/// <summary>
		/// Gets the tab page for the control.
		/// </summary>
		/// <param name="control">Control whose tab is needed.</param>
		/// <returns>Tab page containing the control.</returns>
		TabPage GetTabPage(Control control)
		{
			if (control == null)
				return null;

			// Search hierarchy for tab page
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
		/// Hide the tracker.
		/// </summary>
		private void HideTrackers()
		{
			foreach (Tracker tracker in trackers)
				tracker.Visible = false;
		}

		/// <summary>
		/// Show the tracker.
		/// </summary>
		private void ShowTrackers()
		{
			foreach (Tracker tracker in trackers)
			{
				tracker.Visible = true;
				tracker.BringToFront();
				tracker.UpdatePosition();
			}
		}

		/// <summary>
		/// Selects a control.
		/// </summary>
		/// <param name="control">Control that will be selected.</param>
		private void Select(Control control)
		{
			// Select the tab page
			TabPage tabPage = GetTabPage(control);
			if (tabPage != null && tabPage.Parent is TabControl)
				((TabControl)tabPage.Parent).SelectedTab = tabPage;
			
			// Set trackers
			selected = control;
			foreach (Tracker tracker in trackers)
			{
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

			// Send an event to parent
			OnSelectControl?.Invoke(control);
		}

		/// <summary>
		/// Moves a control in the dialog.
		/// Note: Currently screen coordinate space positions are handled as parent
		/// coordinate space positions, which may fail with some controls.
		/// </summary>
		/// <param name="control">Control that will be moved.</param>
		/// <param name="useSnapToGrid">Snap to grid during movement.</param>
		private void MoveControl(Control control, bool useSnapToGrid)
		{
			if (useSnapToGrid && SnapToGrid == true)
			{
				// If snap to grid is on, adjust the movement to snap to grid
				if (GridSizeX > 1)
					moveOffset.Width = SnapIt(moveOffset.Width, GridSizeX);
				if (GridSizeY > 1)
					moveOffset.Height = SnapIt(moveOffset.Height, GridSizeY);
			}

			// Note: This will work ok if the parent coordinate system
			// has the same origin as the screen.
			control.Location = new Point(
				selectControlPos.X + moveOffset.Width,
				selectControlPos.Y + moveOffset.Height);

			ControlMoved(control);
		}

		/// <summary>
		/// Sends events when the control is moved.
		/// </summary>
		/// <param name="control">The control that was moved.</param>
		private void ControlMoved(Control control)
		{
			Invalidate();

			// Send event to parent.
			OnMoveControl?.Invoke(control);
		}

		/// <summary>
		/// Snap the value to grid.
		/// </summary>
		/// <param name="value">Value that needs to be snapped.</param>
		/// <param name="gridSize">Grid size.</param>
		/// <returns>Snapped value.</returns>
		private int SnapIt(int value, int gridSize)
		{
			if (value == 0)
				return 0;

			int numberOfGridLines = value / gridSize;		// Number of grid lines user the value crosses
			int remainder = value % gridSize;				// How close the value is to the next grid line

			int snappedValue = gridSize * numberOfGridLines;
			if (remainder > gridSize/2)						// Go to the next grid line
				snappedValue += gridSize;
			else if (remainder < -gridSize/2)				// Or to the previous one below zero
				snappedValue -= gridSize;

			return snappedValue;
		}

		/// <summary>
		/// Resize the control by moving the (tl, tr, br, bl) tracker.
		/// Note: Currently screen coordinate space positions are handled as parent
		/// coordinate space positions, which may fail with some controls.
		/// </summary>
		/// <param name="control">The control that is resized.</param>
		/// <param name="tracker">Tracker that is being dragged/moved.</param>
		/// <param name="pos">Current position of the tracker.</param>
		/// <param name="useSnapToGrid">Snap to grid during resizing.</param>
		private void ResizeControl(Control control, Tracker tracker, Point pos, bool useSnapToGrid)
		{
			if (useSnapToGrid && SnapToGrid == true)
			{
				// If snap to grid is on, adjust the new position to snap to grid
				if (GridSizeX > 1)
					pos.X = SnapIt(pos.X, GridSizeX);
				if (GridSizeY > 1)
					pos.Y = SnapIt(pos.Y, GridSizeY);
			}

			switch(tracker.Kind)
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
					control.Width = pos.X - selectControlPos.X;
					control.Height = selectControlPos.Y - pos.Y + selectControlSize.Height;
					break;

				case TrackerKind.Right:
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
		/// Sends events after the control has been resized.
		/// </summary>
		/// <param name="control">The control that hat been resized.</param>
		private void ControlResized(Control control)
		{
			Invalidate();

			// Send event to parent
			OnResizeControl?.Invoke(control);

			if (control is Form)
				SetSize();
		}

		/// <summary>
		/// Returns the point corresponding to the mouse.
		/// </summary>
		/// <param name="message">Message containing the mouse position (mouse message).</param>
		/// <param name="control">Control containing the mouse (control that was under the cursor).</param>
		/// <returns></returns>
		private Point GetPoint(Message message, Control control)
		{
			int x = (short)(int)message.LParam;
			int y = (short)((int)message.LParam >> 16);

			Point screenPoint = control.PointToScreen(new Point(x, y));
			Point localPoint = host.PointToClient(screenPoint);

			return localPoint;
		}

		/// <summary>
		/// Find the child contol whose area contains the position.
		/// </summary>
		/// <param name="container">Container that is parsed recursively.</param>
		/// <param name="pos">Parent coordinate space position in container.</param>
		/// <returns>Child contained in the position.</returns>
		private Control FindControlAtPoint(Control container, Point pos)
		{
			// Iterate through all children and find out if the point
			// is inside them.
			foreach(Control child in container.Controls)
			{
				if (child.Visible && child.Bounds.Contains(pos))
				{
					Control control = FindControlAtPoint(child, new Point(pos.X - child.Left, pos.Y - child.Top));
					if (control != null)
						return control;
					return child;
				}
			}

			return null;
		}
        
		/// <summary>
		/// Find the form child whose area contains the position.
		/// </summary>
		/// <param name="form">Form whose children are searched.</param>
		/// <param name="pos">Form coordinate space position to be searched.</param>
		/// <returns>Control contained in the position.</returns>
		private Control FindControlAtCursor(Control form, Point pos)
		{
			if (!form.Bounds.Contains(pos))
				return null;

			Control control = FindControlAtPoint(form, pos);

			if (control == null)
				return form;

			return control;
		}

		/// <summary>
		/// Return control whose whose clientarea contains the position.
		/// </summary>
		/// <param name="form">Form that is a top level parent containing the control.</param>
		/// <param name="p">Screen position to be searched from the form.</param>
		/// <returns>Control contained in the position.</returns>
		private Control FindControlAtScreenPosition(Control form, Point p)
		{
			if (!form.RectangleToScreen(form.ClientRectangle).Contains(p))
				return null;

			Control currentControl = form;
			Control lastControl = null;

			while (currentControl != null)
			{
				Point cp = currentControl.PointToClient(p);
				lastControl = currentControl;
				currentControl = currentControl.GetChildAtPoint(cp, GetChildAtPointSkip.Invisible|GetChildAtPointSkip.Transparent);
			}

			return lastControl;
		}

		/// <summary>
		/// Keyboard action
		/// </summary>
		private void ProcessKey(object sender, KeyboardMessageEventArgs e)
		{
            if (Locked == true)
                return;
        }

        /// <summary>
        /// Returns the point corresponding to the mouse.
        /// </summary>
        /// <param name="hookPoint">Screen position of the mouse (from the hook).</param>
        /// <param name="control">Control containing the mouse (control that was under the cursor).</param>
        /// <returns></returns>
        private Point GetPoint(HookPoint hookPoint, Control control)
		{
			Point screenPoint = new Point(hookPoint.x, hookPoint.y);
			Point localPoint = host.PointToClient(screenPoint);

			return localPoint;
		}

		/// <summary>
		/// Mouse action
		/// </summary>
		private void ProcessMouse(object sender, MouseMessageEventArgs e)
		{
			try
			{
				Point pos = new Point(e.Point.x, e.Point.y);
				Control control = null;

				if (e.Control != null)
				{
					pos = e.Control.PointToScreen(pos);
					control = e.Control;
				}
				
				if (control == null)
					control = FindControlAtScreenPosition(this, pos);

				if (control == null)
					return;
				if (control.Parent == null)
					return;

				bool useSnapToGrid = ((inputHookHelper.GetKeyStates() & 4) == 0);
                                
                // Handle drag events
                if (control is Tracker || activeTracker != null)
                {
                    if (Locked == true)
                        return;

                    if (e.MessageType == MouseMessage.LButtonDown)
                    {
                        if (control is Tracker)
                            activeTracker = control as Tracker;
                    }
                    else if (e.MessageType == MouseMessage.MouseMove)
                    {
                        Point newPos = GetPoint(e.Point, control);

                        if ((e.WParam & (int)MK.MK_LBUTTON) != 0 && selectControl != null)
                        {
                            HideTrackers();
                            ResizeControl(selectControl, activeTracker, newPos, useSnapToGrid);
                        }
                    }
                    else if (e.MessageType == MouseMessage.LButtonUp)
                    {
                        ShowTrackers();
                        activeTracker = null;
                    }
                }
                else
                {
                    if (e.MessageType == MouseMessage.LButtonDown)
                    {
                        Point newPos = GetPoint(e.Point, control);

                        moveControl = control;

                        selectControl = control;
                        selectControlPos = control.Location;
                        selectControlSize = control.Size;

                        downPos = newPos;
                        selectControlZOrder = control.Parent.Controls.GetChildIndex(selectControl);
                        selectControl.BringToFront();
                        Select(control);
                        Focus();
                    }
                    else if (Locked == false && e.MessageType == MouseMessage.MouseMove)
                    {
                        Point newPos = GetPoint(e.Point, control);
                        if (moveControl != null && (newPos.X != downPos.X || newPos.Y != downPos.Y))
                        {
                            moveOffset.Width = newPos.X - downPos.X;
                            moveOffset.Height = newPos.Y - downPos.Y;

                            HideTrackers();
                            MoveControl(selectControl, useSnapToGrid);
                        }
                    }
                    else if (Locked == false && e.MessageType == MouseMessage.LButtonUp)
                    {
                        if (selectControl != null)
                            selectControl.Parent.Controls.SetChildIndex(selectControl, selectControlZOrder);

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
		/// Initialize the control.
		/// </summary>
		/// <param name="control">Control to be initialized.</param>
		private void InitializeControl(Control control)
		{
			control.Enabled = true;
		}
		#endregion

		#region Creation logic
		/// <summary>
		/// Add component to form that has been set previously with CreateHost.
		/// </summary>
		/// <param name="typeName">Type of the component.</param>
		/// <param name="name">Name of the component.</param>
		public void AddComponentToForm(string typeName, string name)
		{
			object obj = null;
			Type type = Type.GetType(typeName);
			if (type == null)
				obj = new UnknownControl(typeName);
			else
				obj = Activator.CreateInstance(type);

			if (obj is Control)
			{
				Control control = (Control)obj;
				this.activeComponent = control;
				control.Name = name;
				host.Controls.Add(control);
			}
			else if (obj is System.ComponentModel.Component)
			{
				this.activeComponent = (System.ComponentModel.Component)obj;
				PropertyInfo prop = this.activeComponent.GetType().GetProperty("Name");
				if (prop != null && prop.PropertyType.Equals(typeof(string)))
				{
					prop.SetValue(this.activeComponent, name, null);
					components.Add(this.activeComponent);
				}
			}
		}

		/// <summary>
		/// Create the host for other controls.
		/// </summary>
		/// <param name="typeName">C# type of the host.</param>
		/// <returns>The create host.</returns>
		public Control CreateHost(string typeName)
		{
			Control control = null;

			Type type = Type.GetType(typeName);
			if (type == null)
			{
				string[] parts = typeName.Split(',');
				foreach (Assembly assembly in assemblies)
				{
					type = assembly.GetType(parts[0]);
					if (type != null)
						break;
				}
			}
			if (type == null)
				control = new Form();
			else
				control = Activator.CreateInstance(type) as Control;

			control.Name = "HostControl";
			
			return control;
		}

		/// <summary>
		/// Create component on a control.
		/// </summary>
		/// <param name="parentName">Name of the parent that the component will be created under.</param>
		/// <param name="typeName">C# type of the component.</param>
		/// <param name="name">Name of the component (to be created).</param>
		public void AddComponent(string parentName, string typeName, string name)
		{
			object obj = null;
			Type type = Type.GetType(typeName);
			if (type == null)
			{
				string[] parts = typeName.Split(',');
				foreach (Assembly assembly in assemblies)
				{
					type = assembly.GetType(parts[0]);
					if (type != null)
						break;
				}
			}
			if (type == null)
				obj = new UnknownControl(typeName);
			else
				obj = Activator.CreateInstance(type);

			if (obj is Control)
			{
				Control control = (Control)obj;
				this.activeComponent = control;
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
			else if (obj is System.ComponentModel.Component)
			{
				this.activeComponent = (System.ComponentModel.Component)obj;
				PropertyInfo prop = this.activeComponent.GetType().GetProperty("Name");
				if (prop != null && prop.PropertyType.Equals(typeof(string)))
				{
					prop.SetValue(this.activeComponent, name, null);
					this.components.Add(this.activeComponent);
				}
			}
			
		}

		/// <summary>
		/// Find component whose name contains the name.
		/// </summary>
		/// <param name="name">Name of the component.</param>
		/// <returns>Found component.</returns>
		public System.ComponentModel.Component FindComponent(string name)
		{
			for (int i = 0; i < components.Count; i++)
			{
				System.ComponentModel.Component component = (System.ComponentModel.Component)components[i];
				PropertyInfo prop = component.GetType().GetProperty("Name");
				if (prop != null && name == (string)prop.GetValue(component, null))
					return component;
			}

			return null;
		}

		/// <summary>
		/// Find control whose name contains the name.
		/// </summary>
		/// <param name="name">Name of the control.</param>
		/// <returns>Found control.</returns>
		public Control FindControl(string name)
		{
			if (name == "")
			{
				if (this.activeComponent is Control)
					return (Control)this.activeComponent;
				return null;
			}

			int index = name.IndexOf('.');
			if (index >= 0)
			{
				string controlName = name.Substring(0, index);
				string propertyName = name.Remove(0, index + 1);
				Control[] controls = this.host.Controls.Find(controlName, true);
				if (controls.Length > 0)
				{
					Control control = controls[0];
					PropertyInfo prop = control.GetType().GetProperty(propertyName);
					if (prop != null)
					{
						object obj = prop.GetValue(control, null);
						if (obj is Control)
							return (Control)obj;
					}
				}
			}
			else if (host != null)
			{
				Control[] controls = this.host.Controls.Find(name, true);
				if (controls.Length > 0)
					return controls[0];
			}

			return null;
		}

		/// <summary>
		/// Holds the items in the collection.
		/// </summary>
		/// <param name="collection">Collection to be changed.</param>
		/// <param name="value">Value that will be added to the collection.</param>
		/// <param name="index">Index in the collection where the value will be placed.</param>
		private void ProcessListBoxItem(ListBox.ObjectCollection collection, string value, int index)
		{
			if (index == -1)
				index = 0;

			while (collection.Count < index + 1)
				collection.Add("");
			collection[index] = value;
		}

		/// <summary>
		/// Holds the items in the collection.
		/// </summary>
		/// <param name="collection">Collection to be changed.</param>
		/// <param name="value">Value that will be added to the collection.</param>
		/// <param name="index">Index in the collection where the value will be placed.</param>
		private void ProcessComboBoxItem(ComboBox.ObjectCollection collection, string value, int index)
		{
			if (index == -1)
				index = 0;

			while (collection.Count < index + 1)
				collection.Add("");
			collection[index] = value;
		}

		private void ProcessTreeNode(TreeNodeCollection collection, TreeNode value, int index)
		{
			if (index == -1)
				index = 0;

			while (collection.Count < index + 1)
				collection.Add(new TreeNode());
			collection[index] = value;
		}

		private void ProcessListViewGroup(ListViewGroupCollection collection, ListViewGroup value, int index)
		{
			if (index == -1)
				index = 0;

			while (collection.Count < index + 1)
				collection.Add(new ListViewGroup());
			collection[index] = value;
		}

		private void ProcessListViewItem(ListView.ListViewItemCollection collection, ListViewItem value, int index)
		{
			if (index == -1)
				index = 0;

			while (collection.Count < index + 1)
				collection.Add(new ListViewItem());
			collection[index] = value;
		}

		/// <summary>
		/// Sets the value of the property in the component last added.
		/// </summary>
		/// <param name="propertyName">Name of the property.</param>
		/// <param name="value">Value for the property, string, image, font, color, etc.</param>
		public void SetComponentProperty(string propertyName, object value)
		{
			SetProperty(activeComponent, propertyName, value);
		}
		/// <summary>
		/// Sets the value for the property of the form.
		/// </summary>
		/// <param name="propertyName">Name of the property.</param>
		/// <param name="value">Value for the property, string, image, font, color, etc.</param>
		public void SetFormProperty(string propertyName, object value)
		{
			SetProperty(host, propertyName, value);
		}

		public void SetContextProperty(string context, object value)
		{
			string componentName = context.Split('.')[0];
			string propertyName = context.Substring(componentName.Length + 1, context.Length - componentName.Length - 1);
			SetProperty(componentName, propertyName, value);
		}

		/// <summary>
		/// Sets the value of the property in the specified component.
		/// </summary>
		/// <param name="componentName">Name of the component.</param>
		/// <param name="propertyName">Name of the property.</param>
		/// <param name="value">Value for the property, string, image, font, color, etc.</param>
		public void SetProperty(string componentName, string propertyName, object value)
		{
			System.ComponentModel.Component component;
			if (componentName != null && componentName != "" && componentName != "$this")
			{
				Control[] controls = host.Controls.Find(componentName, true);
				if (controls.Length > 0)
					component = controls[0];
				else
					component = FindComponent(componentName);
			}
			else
				component = host;
			SetProperty(component, propertyName, value);
		}

		public void SetProperty(System.ComponentModel.Component component, string propertyName, object value)
		{
			if (component == null)
				return;

			string[] list = propertyName.Split('.');

			int listboxIndex = -1;
			object subComponent = component;
			PropertyInfo prop;
			int i;
			for (i = 0; i < list.Length - 1; i++)
			{
				prop = subComponent.GetType().GetProperty(list[i]);
				if (prop == null)
					return;
				subComponent = prop.GetValue(subComponent, null);
				if (subComponent == null)
					return;
			}

			prop = subComponent.GetType().GetProperty(list[i]);
			if (prop == null)
			{
				if (char.IsDigit(list[i][list[i].Length - 1]))
				{
					string newName = list[i];
					while (char.IsDigit(newName[newName.Length - 1]))
						newName = newName.Remove(newName.Length - 1, 1);

					listboxIndex = Convert.ToInt32(list[i].Substring(newName.Length, list[i].Length - newName.Length), 10);

					prop = subComponent.GetType().GetProperty(newName);
					if (prop == null)
						return;
				}
				else
					return;
			}
			
			if (prop.PropertyType.Equals(typeof(ListBox.ObjectCollection)) && value is string)
			{
				ProcessListBoxItem((ListBox.ObjectCollection)prop.GetValue(subComponent, null), (string)value, listboxIndex);
				return;
			}
			if (prop.PropertyType.Equals(typeof(ComboBox.ObjectCollection)) && value is string)
			{
				ProcessComboBoxItem((ComboBox.ObjectCollection)prop.GetValue(subComponent, null), (string)value, listboxIndex);
				return;
			}
			if (prop.PropertyType.Equals(typeof(TreeNodeCollection)) && value is TreeNode)
			{
				ProcessTreeNode((TreeNodeCollection)prop.GetValue(subComponent, null), (TreeNode)value, listboxIndex);
				return;
			}
			if (prop.PropertyType.Equals(typeof(ListViewGroupCollection)) && value is ListViewGroup)
			{
				ProcessListViewGroup((ListViewGroupCollection)prop.GetValue(subComponent, null), (ListViewGroup)value, listboxIndex);
				return;
			}
			if (prop.PropertyType.Equals(typeof(ListView.ListViewItemCollection)) && value is ListViewItem)
			{
				ProcessListViewItem((ListView.ListViewItemCollection)prop.GetValue(subComponent, null), (ListViewItem)value, listboxIndex);
				return;
			}

			if (prop.PropertyType == typeof(Char) && value is String)
				value = ((string)value)[0];

			prop.SetValue(subComponent, value, null);
		}
		/// <summary>
		/// Extracts the object name from a string containing a name like: button1.Text
		/// </summary>
		/// <param name="value">String containing object name and property.</param>
		/// <returns>Object name.</returns>
		string ParseName(string value)
		{
			int index = value.IndexOf('.');
			// A name without a dot names no property
			return index < 0 ? value : value.Substring(0, index);
		}

		/// <summary>
		/// Extracts the property name from a string containing a name like: button1.Text
		/// </summary>
		/// <param name="value">String containing object name and property.</param>
		/// <returns>Property name.</returns>
		string ParseProperty(string value)
		{
			int index = value.IndexOf('.');
			return value.Substring(index + 1);
		}

		void SetSize()
		{
			Width = host.Width + 10;
			Height = host.Height + 10;
		}

		/// <summary>
		/// Show the form built.
		/// </summary>
		public void ShowForm()
		{
			SetSize();
			host.Show();
		}

		/// <summary>
		/// Sets the value for the MenuComponents property in a MdiWindowListItem control.
		/// </summary>
		/// <param name="componentName">Name of the control to be set.</param>
		/// <param name="propertyName">C# name of the property (MenuComponents).</param>
		/// <param name="methodName">C# name of the method that will set the MenuComponents.</param>
		/// <param name="itemNames">Names of the components that are added to MenuComponents.</param>
		/// <param name="itemType">C# type of the menu component.</param>
		public void SetCollection(string componentName, string propertyName, string methodName, string itemType, string[] itemNames)
		{
			if (itemNames == null || itemNames.Length == 0)
				return;

			// The control whose menu items are set
			System.ComponentModel.Component component = FindControl(componentName);
			if (component == null)
				component = FindComponent(componentName);
			if (component == null)
				return;

			// MdiWindowListItem.MenuComponents -property
			PropertyInfo prop = component.GetType().GetProperty(propertyName);
			if (prop == null)
				return;
			object subComponent = prop.GetValue(component, null);
			if (subComponent == null)
				return;

			// Menu item
			System.ComponentModel.Component childComponent = FindComponent(itemNames[0]);
			if (childComponent == null)
				return;

			// QI (Quick & Dirty) Scan the items collection for the type
			Type itemTypeObj = null;
			if (itemType != null && itemType != "")
			{
				itemTypeObj = Type.GetType(itemType);
				if (itemTypeObj == null)
				{
					itemType = itemType + ", " + childComponent.GetType().Assembly.FullName;
					itemTypeObj = Type.GetType(itemType);
				}
			}

			if (itemTypeObj == null)
			{
				if (childComponent is ToolStripItem)
					itemTypeObj = typeof(ToolStripItem);
				else
					itemTypeObj = childComponent.GetType();
			}

			object[] array = (object[])Array.CreateInstance(itemTypeObj, itemNames.Length);
			MethodInfo method = subComponent.GetType().GetMethod(methodName, new Type[] { array.GetType() });
			if (method == null)
				return;

			for (int i = 0; i < itemNames.Length; i++)
				array[i] = FindComponent(itemNames[i]); // Get menu item from components
			
			method.Invoke(subComponent, new object[] { array  });
		}

		/// <summary>
		/// Load assembly containing custom components (for example devexpress.dll).
		/// </summary>
		/// <param name="fileName">Filename in the filesystem (with full path).</param>
		public void LoadAssembly(string fileName)
		{
			Assembly assembly = Assembly.LoadFrom(fileName);
			if (assembly != null)
				assemblies.Add(assembly);
		}

		/// <summary>
		/// Read data from resx.
		/// </summary>
		/// <param name="fileName">Resource file.</param>
		public void LoadResx(string fileName)
		{
			using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
				LoadResx(stream);
		}

		/// <summary>
		/// Read data from resx.
		/// </summary>
		/// <param name="stream">Resource stream.</param>
		public void LoadResx(Stream stream)
		{
			LoadReader(new ResXResourceReader(stream));
		}

		/// <summary>
		/// Read data from resources.
		/// </summary>
		/// <param name="fileName">Resource file.</param>
		public void LoadResources(string fileName)
		{
			using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
				LoadResources(stream);
		}

		/// <summary>
		/// Read data from resources.
		/// </summary>
		/// <param name="stream">Resource stream.</param>
		public void LoadResources(Stream stream)
		{
			LoadReader(new ResourceReader(stream));
		}

		public void SelectControl(string controlName)
		{
			if (string.IsNullOrEmpty(controlName))
				Select(null);
			else
				Select(FindControl(controlName));
		}

		//
		// Helper method for adding components recursively in the correct order
		private void AddChildren(ResxComponent component, List<ResxComponent> components)
		{
			if (components.Count == 0)
				return;

			int i = 0;
			while(i < components.Count)
			{
				ResxComponent child = components[i];
				if (component.name == child.parentName || (component.name == "$this" && child.parentName == null))
				{
					component.components.Add(child);
					components.Remove(child);
				}
				else
					i++;
			}

			foreach(ResxComponent child in component.components)
				AddChildren(child, components);
		}

		private void AddComponents(ResxComponent component)
		{
			if (component.name == "$this")
			{
				foreach (ResxProperty prop in component.properties)
				{
					try
					{
						SetFormProperty(prop.name, prop.value);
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

				foreach (ResxProperty prop in component.properties)
				{
					try
					{
						SetComponentProperty(prop.name, prop.value);
					}
					catch
					{
					}
				}
			}

			foreach (ResxComponent child in component.components)
				AddComponents(child);
		}

		private void SortComponents(ResxComponent component)
		{
			if (component.components.Count > 1)
			{
				component.components.Sort(delegate(ResxComponent component1, ResxComponent component2)
				{
					return component1.zOrder - component2.zOrder;
				});
			}

			foreach (ResxComponent child in component.components)
				SortComponents(child);
		}

		/// <summary>
		/// Open external resource file, read its components and add them to the hosting form.
		/// </summary>
		/// <param name="reader">Resource file.</param>
		public void LoadReader(IResourceReader reader)
		{
			Hashtable components = new Hashtable();

			// Find out components contained.
			List<ResxComponent> componentList = new List<ResxComponent>();
			string menuName = "";
			componentList.Clear();
			this.components.Clear();
			foreach (DictionaryEntry entry in reader)
			{
				string name = entry.Key.ToString();
				if (name.IndexOf(".Type") > 0) // Component.Type
				{
					string componentName = ParseName(name.Substring(2));
					ResxComponent component = new ResxComponent();
					component.name = componentName;
					component.type = entry.Value.ToString();
                    if (component.type.IndexOf("Version=") == -1)
                        component.type = component.type + ", Version=4.0.0.0";

                    if (component.type.IndexOf("System.Windows.Forms.MenuStrip,") == 0)
						menuName = componentName;

					if (!components.Contains(componentName))
					{
						components.Add(componentName, component);
						componentList.Add(component);
					}
				}
			}

			// Find out parent of each component
			foreach (DictionaryEntry entry in reader)
			{
				string name = entry.Key.ToString();
				if (name.IndexOf(".Parent") > 0) // Name.Parent
				{
					string componentName = ParseName(name.Substring(2));
					if (componentName == "$this")
						continue;
					string parentName = entry.Value.ToString();
					if (parentName == "$this")
						continue;

					ResxComponent componentObject = (ResxComponent)components[componentName];
					if (componentObject != null)
						componentObject.parentName = parentName;
				}
			}

			// Find out menu strip items' parent if not defined. A ToolStrip on the form keeps its
			// own, and with no menu strip the items stay on the form.
			foreach (DictionaryEntry entry in components)
			{
				ResxComponent child = (ResxComponent)entry.Value;
				if (child.parentName == null && menuName != "" && child.type.IndexOf("System.Windows.Forms.ToolStrip") == 0
					&& !typeof(Control).IsAssignableFrom(Type.GetType(child.type)))
					child.parentName = menuName;
			}

			// Read all component properties.
			foreach (DictionaryEntry entry in reader)
			{
				string name = entry.Key.ToString();
				if (name.IndexOf(">>") >= 0)
				{
					name = name.Remove(0, 2);
					string componentName = ParseName(name);
					string propertyName = ParseProperty(name);

					if (propertyName == "ZOrder")
					{
						string valueString = entry.Value.ToString();
						ResxComponent child = (ResxComponent)components[componentName];
						int zOrder;
						if (Int32.TryParse(valueString, out zOrder))
							child.zOrder = zOrder;
					}

					continue;
				}
				else
				{
					string componentName = ParseName(name);
					string propertyName = ParseProperty(name);

					ResxComponent componentObject = (ResxComponent)components[componentName];
					if (componentObject != null)
						componentObject.Add(new ResxProperty(propertyName, entry.Value));
				}
			}
			reader.Close();

			// Create the host form
			if (host != null)
			{
				Controls.Remove(host);
				host.Dispose();
			}
			host = null;
			foreach (DictionaryEntry entry in components)
			{
				ResxComponent child = (ResxComponent)entry.Value;
				if (child.name == "$this")
				{
					host = CreateHost(child.type);
					break;
				}
			}
			if (host == null)
				host = new Form();
			host.Left = 5;
			host.Top = 5;
			if (host is Form)
				((Form)host).TopLevel = false;
			Controls.Add(host);
			InitializeControl(host);

			// Add mouse handler for the host form, in place of the previous one
			if (inputHookHelper != null)
				inputHookHelper.Dispose();
			inputHookHelper = new InputHookHelper();
			inputHookHelper.MouseMessage += new EventHandler<MouseMessageEventArgs>(ProcessMouse);
			inputHookHelper.InstallHooks();

			// Find root component
			ResxComponent rootComponent = componentList.Find(delegate(ResxComponent component)
			{
				return component.name == "$this";
			});

			if (rootComponent != null)
			{
				componentList.Remove(rootComponent);
				// Recursively add components by hierarchy		
				AddChildren(rootComponent, componentList);
				// All components listed must be added with the correct Z-Order
				SortComponents(rootComponent);

				// Add components the recursive way
				AddComponents(rootComponent);
			}

			// Show host form
			ShowForm();
			Select(host);
		}
		#endregion
				
	}

}
