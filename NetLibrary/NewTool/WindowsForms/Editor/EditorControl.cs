/*
 * Rebuilds a form from .resx or binary resource data inside a user control and lets the user
 * select its controls and nudge them with the arrow keys. LoadReader turns the resource entries
 * into a tree of ResxComponent nodes and creates the host from the root entry. It then creates
 * each child through AddComponent and applies the stored properties through the reflective
 * SetProperty overloads. Clicks reach ControlMouseClick through the MouseClick handler that
 * InitializeControl adds, and key messages reach HandleKeyEvent through an application message
 * filter installed on each load. Both paths end in Select, which attaches the eight trackers and
 * raises OnSelectControl; moves and resizes only notify listeners through OnMoveControl and
 * OnResizeControl.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;
using NewTool.WindowsForms.Editor;

namespace NewTool.WindowsForms.Editor
{
    /// <summary>
    /// Signatures of the editor's notification events. Each passes the affected control, which is
    /// null when a selection is cleared.
    /// </summary>
    public delegate void SelectControlHandler(Control control);
    public delegate void MoveControlHandler(Control control);
    public delegate void ResizeControlHandler(Control control);

    class EditorControl : UserControl
    {
        public event SelectControlHandler OnSelectControl;
        public event MoveControlHandler OnMoveControl;
        public event ResizeControlHandler OnResizeControl;
        
        /// <summary>
        /// The eight trackers are created once, here. Select later attaches them to whichever
        /// control is chosen, so they are never recreated.
        /// </summary>
        public EditorControl()
        {
            Dock = DockStyle.None;
            BackColor = System.Drawing.Color.White;
            foreach (TrackerKind kind in Enum.GetValues(typeof(TrackerKind)))
            {
                Tracker tracker = new Tracker(kind);
                tracker.Left = 10;
                tracker.Top = 10;
                trackers[(int)kind] = tracker;
                Controls.Add(tracker);
            }            
        }

        /// <summary>
        /// The base method is not called, so the editor's own MouseDown event is never raised.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
        }

        /// <summary>
        /// Starts from the parent, not the control itself, and returns the nearest enclosing
        /// TabPage, or null when there is none or the control is null.
        /// </summary>
        TabPage GetTabPage(Control control)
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
        /// The enclosing TabControl is switched first to the page holding the control, so a control
        /// on a hidden tab is shown before trackers are placed on it. With null, the trackers are
        /// hidden and pointed at the host.
        /// </summary>
        void Select(Control control)
        {                                            
            TabPage tabPage = GetTabPage(control);
            if (tabPage != null && tabPage.Parent is TabControl)
                ((TabControl)tabPage.Parent).SelectedTab = tabPage;

            this.selected = control;
            for (int i = 0; i < this.trackers.Length; i++)
            {
                Tracker tracker = this.trackers[i];
                if (this.selected != null)
                {
                    tracker.ClientControl = control;
                    tracker.Visible = true;                    
                    tracker.BringToFront();
                    tracker.UpdatePosition();
                }
                else
                {
                    tracker.ClientControl = this.host;
                    tracker.Visible = false;
                }
            }
            Invalidate();
            if (OnSelectControl != null)
                OnSelectControl(control);
        }

        /// <summary>
        /// Only repaints and notifies without moving anything; callers change the bounds first.
        /// </summary>
        void MoveControl(Control control)
        {
            Invalidate();
            if (OnMoveControl != null)
                OnMoveControl(control);
        }

        /// <summary>
        /// Only repaints and notifies; HandleKeyEvent has already changed the size.
        /// </summary>
        void ResizeControl(Control control)
        {
            Invalidate();
            if (OnResizeControl != null)
                OnResizeControl(control);
        }

        /// <summary>
        /// sender is the control whose MouseClick fired. A sender that is not a Control becomes
        /// null and clears the selection.
        /// </summary>
        void ControlMouseClick(object sender, MouseEventArgs e)
        {                          
            Select(sender as Control);            
        }
                
        void HandleCapturedMouseEvent(object sender, MouseEventArgs e)
        {
            Select(sender as Control);
        }

        /// <summary>
        /// Button down selects the control and starts tracking, and button up stops it. While
        /// tracking, a mouse move raises OnMoveControl for the control without changing its
        /// position.
        /// </summary>
        void HandleMouseEvent(Message message, Control control)
        {
            if (message.Msg == CaptureEvents.WM_LBUTTONDOWN)
            {
                Select(control);
                this.tracking = true;
            }
            else if (message.Msg == CaptureEvents.WM_LBUTTONUP)
            {
                this.tracking = false;
            }
            else if (message.Msg == CaptureEvents.WM_MOUSEMOVE)
            {
                if (tracking)
                    MoveControl(control);
            }
        }

        /// <summary>
        /// Arrow keys move the selected control by 1 pixel, or by 8 with Shift. With Ctrl or Alt
        /// held they change its width or height instead, and Left and Up shrink it, so
        /// Shift+Ctrl+Right widens by 8. The modifiers are read from Control.ModifierKeys when the
        /// message is handled, not from the message. Nothing happens without a selection.
        /// </summary>
        void HandleKeyEvent(Message message, int vKey)
        {
            if (selected == null)
                return;

            bool shift = (Control.ModifierKeys & Keys.Shift) == Keys.Shift;
            bool resize = ((Control.ModifierKeys & Keys.Control) == Keys.Control)
                || ((Control.ModifierKeys & Keys.Alt) == Keys.Alt);
            int size = shift ? 8 : 1;

            if (vKey == CaptureEvents.VK_RIGHT)
            {
                if (resize)
                    selected.Width += size;                
                else
                    selected.Left += size;
            }
            else if (vKey == CaptureEvents.VK_LEFT)
            {
                if (resize)
                    selected.Width -= size;
                else
                    selected.Left -= size;
            }
            else if (vKey == CaptureEvents.VK_UP)
            {
                if (resize)
                    selected.Height -= size;
                else
                    selected.Top -= size;                
            }
            else if (vKey == CaptureEvents.VK_DOWN)
            {
                if (resize)
                    selected.Height += size;
                else
                    selected.Top += size;
            }
            // Selecting again moves the trackers around the new bounds before listeners are
            // notified.
            this.Select(selected);
            if (resize)
                ResizeControl(selected);
            else
                MoveControl(selected);
        }

        /// <summary>
        /// Enables the control and hooks its MouseClick, so clicking it in the editor selects it.
        /// LoadReader applies the stored properties after this call, so a stored Enabled value
        /// still wins.
        /// </summary>
        void InitializeControl(Control control)
        {
            control.Enabled = true;
            control.MouseClick += new MouseEventHandler(ControlMouseClick);
        }

        /// <summary>
        /// Resolves the type with Type.GetType alone and always adds a control directly to the
        /// host, without InitializeControl. An unresolved type becomes an UnknownControl. A
        /// component is registered for FindComponent only when it has a string Name property.
        /// </summary>
        public void AddComponentToForm(string typeName, string name)
        {
            object component = null;            
            
            Type type = Type.GetType(typeName);            
            if (type == null)
            {
                component = new UnknownControl(typeName);
            }
            else
            {
                component = Activator.CreateInstance(type);
            }

            if (component is Control)
            {
                Control control = (Control)component;                
                activeComponent = control;
                control.Name = name;
                this.host.Controls.Add(control);                
            }
            else if (component is System.ComponentModel.Component)
            {
                activeComponent = (System.ComponentModel.Component)component;
                PropertyInfo property = activeComponent.GetType().GetProperty("Name");
                if (property != null && property.PropertyType.Equals(typeof(string)))
                {
                    property.SetValue(activeComponent, name, null);
                    components.Add(activeComponent);
                }
            }
        }

        /// <summary>
        /// When Type.GetType fails, only the part before the first comma is looked up in each
        /// loaded assembly, in loading order, and the first match wins. An unresolved type gives a
        /// plain Form; the result is always named HostControl.
        /// </summary>
        public Control CreateHost(string typeName)
        {
            Control host = null;

            Type type = Type.GetType(typeName);
            if (type == null)
            {
                string[] typeNames = typeName.Split(',');
                foreach (Assembly assembly in assemblies)
                {
                    type = assembly.GetType(typeNames[0]);
                    if (type != null)
                        break;                        
                }
            }
            if (type == null)
            {
                host = new Form();
            }
            else
            {
                host = Activator.CreateInstance(type) as Control;
            }

            host.Name = "HostControl";
            return host;
        }

        /// <summary>
        /// Resolves the type as CreateHost does, becomes the active component for the property
        /// calls that follow, and for a control adds it to the named parent. The host is used when
        /// the parent name is empty or unknown, so a parent must be created before its children to
        /// hold them.
        /// </summary>
        public void AddComponent(string parentName, string typeName, string name)
        {            
            object component = null;

            Type type = Type.GetType(typeName);
            if (type == null)
            {
                string[] typeNames = typeName.Split(',');
                foreach (Assembly assembly in assemblies)
                {
                    type = assembly.GetType(typeNames[0]);
                    if (type != null)
                        break;
                }
            }

            if (type == null)
            {
                component = new UnknownControl(typeName);
            }
            else
            {
                component = Activator.CreateInstance(type);
            }

            if (component is Control)
            {
                Control control = (Control)component;                
                activeComponent = control;
                control.Name = name;

                Control parent = null;
                if (parentName == null || parentName == "")
                {
                    parent = this.host;
                }
                else
                {
                    parent = this.FindControl(parentName);
                    if (parent == null)
                        parent = this.host;
                }
                parent.Controls.Add(control);
                this.InitializeControl(control);
            }
            else if (component is System.ComponentModel.Component)
            {
                activeComponent = (System.ComponentModel.Component)component;
                PropertyInfo property = activeComponent.GetType().GetProperty("Name");
                if (property != null && property.PropertyType.Equals(typeof(string)))
                {
                    property.SetValue(activeComponent, name, null);
                    components.Add(activeComponent);
                }
            }
        }

        /// <summary>
        /// Searches the registered components linearly, reading each Name through reflection. The
        /// first match wins, and the result is null when none match; controls are not in this list.
        /// </summary>
        public System.ComponentModel.Component FindComponent(string name)
        {
            for (int i = 0; i < components.Count; i++)
            {
                System.ComponentModel.Component component =
                    (System.ComponentModel.Component)components[i];

                PropertyInfo property = component.GetType().GetProperty("Name");
                if (property != null && name == (string)property.GetValue(component, null))
                {
                    return component;
                }
            }
            return null;
        }

        /// <summary>
        /// A dotted name such as panel.Prop finds the first control named panel anywhere under the
        /// host and returns the control held in its Prop property. Only the first dot splits the
        /// name. An empty name returns the active component if it is a control.
        /// </summary>
        public Control FindControl(string name)
        {
            if (name != "")
            {
                int i = name.IndexOf('.');
                if (i < 0)
                {
                    Control[] controls = this.host.Controls.Find(name, true);
                    if (controls.Length > 0)
                    {
                        return controls[0];
                    }
                }
                else
                {
                    string containerName = name.Substring(0, i);
                    string propertyName = name.Remove(0, i + 1);
                    Control[] controls = this.host.Controls.Find(containerName, true);
                    if (controls.Length > 0)
                    {
                        Control container = controls[0];
                        PropertyInfo property = container.GetType().GetProperty(propertyName);                        
                        if (property != null)
                        {
                            object value = property.GetValue(container, null);
                            if (value is Control)
                                return (Control)value;
                        }
                    }
                }
                return null;
            }
            else
            {
                if (activeComponent is Control)
                    return (Control)activeComponent;
                return null;
            }
        }

        /// <summary>
        /// Puts value at index, first padding the collection with empty strings; an index of -1
        /// means 0. With one item and index 3, three fillers are added so the count is 4, and then
        /// item 3 is replaced.
        /// </summary>
        private void ProcessListBoxItem(
        System.Windows.Forms.ListBox.ObjectCollection collection,
        string value, int index)
        {
            if (index == -1)
                index = 0;
            while (collection.Count < index + 1)
            {
                collection.Add("");
            }
            collection[index] = value;
        }

        /// <summary>
        /// Same padding rule as the list box case.
        /// </summary>
        private void ProcessComboBoxItem(
            System.Windows.Forms.ComboBox.ObjectCollection collection,
            string value,
            int index)
        {
            if (index == -1)
                index = 0;
            while (collection.Count < index + 1)
            {
                collection.Add("");
            }
            collection[index] = value;
        }

        /// <summary>
        /// Same padding rule, with empty tree nodes as fillers.
        /// </summary>
        private void ProcessTreeNode(
            System.Windows.Forms.TreeNodeCollection collection,
            System.Windows.Forms.TreeNode value,
            int index)
        {
            if (index == -1)
                index = 0;
            while (collection.Count < index + 1)
            {
                collection.Add(new System.Windows.Forms.TreeNode());
            }
            collection[index] = value;
        }

        /// <summary>
        /// Same padding rule, with empty groups as fillers.
        /// </summary>
        private void ProcessListViewGroup(
        System.Windows.Forms.ListViewGroupCollection collection,
        System.Windows.Forms.ListViewGroup value,
        int index)
        {
            if (index == -1)
                index = 0;
            while (collection.Count < index + 1)
            {
                collection.Add(new System.Windows.Forms.ListViewGroup());
            }
            collection[index] = value;
        }

        /// <summary>
        /// Same padding rule, with empty list view items as fillers.
        /// </summary>
        private void ProcessListViewItem(
        System.Windows.Forms.ListView.ListViewItemCollection collection,
        System.Windows.Forms.ListViewItem value,
        int index)
        {
            if (index == -1)
                index = 0;
            while (collection.Count < index + 1)
            {
                collection.Add(new System.Windows.Forms.ListViewItem());
            }
            collection[index] = value;
        }

        /// <summary>
        /// Targets the object made by the latest AddComponent call, so it must follow that call.
        /// </summary>
        public void SetComponentProperty(string propertyName, object value)
        {
            this.SetProperty(activeComponent, propertyName, value);
        }

        public void SetFormProperty(string propertyName, object value)
        {
            this.SetProperty(this.host, propertyName, value);
        }

        /// <summary>
        /// Splits at the first dot, so button1.Font.Size sets Font.Size on button1. A context
        /// without a dot puts the Substring start past the end, which throws.
        /// </summary>
        public void SetContextProperty(string context, object value)
        {
            string[] componentNames = context.Split('.');
            string componentName = componentNames[0];
            string propertyName = context.Substring(
                componentName.Length + 1,
                context.Length - componentName.Length - 1);
            this.SetProperty(componentName, propertyName, value);
        }

        /// <summary>
        /// A null, empty or $this name addresses the host. Other names are searched among all
        /// controls under the host, then among registered components. When nothing is found,
        /// component stays null and the call does nothing.
        /// </summary>
        public void SetProperty(string componentName, string propertyName, object value)
        {            
            System.ComponentModel.Component component = null;            
            if (componentName != null && componentName != "" && componentName != "$this")
            {
                Control[] controls = this.host.Controls.Find(componentName, true);
                if (controls.Length > 0)
                {
                    component = controls[0];
                }
                else
                {
                    component = this.FindComponent(componentName);
                }
            }
            else
            {
                component = this.host;
            }
            this.SetProperty(component, propertyName, value);
        }

        /// <summary>
        /// Follows the dotted path through property getters and returns silently at a missing
        /// property or a null value. If the last segment is not a property but ends in digits, the
        /// digits become an index, so Items2 means Items at index 2. Collection properties receive
        /// the value at that index; any other property is assigned directly.
        /// </summary>
        public void SetProperty(
            System.ComponentModel.Component component, 
            string propertyName, 
            object value)
        {            
            if (component == null)
                return;

            string[] propertyNames = propertyName.Split('.');

            int index = -1;
            object current = component;
            PropertyInfo info = null;
            int i = 0;
            for (; i < propertyNames.Length - 1; i++)
            {                
                info = current.GetType().GetProperty(propertyNames[i]);
                if (info == null)
                    return;
                current = info.GetValue(current, null);
                if (current == null)
                    return;
            }

            info = current.GetType().GetProperty(propertyNames[i]);
            if (info == null)
            {                
                if (Char.IsDigit(propertyNames[i][propertyNames[i].Length - 1]))
                {
                    string s = propertyNames[i];
                    while (Char.IsDigit(s[s.Length - 1]))
                    {
                        s = s.Remove(s.Length - 1, 1);
                    }
                    // For Items12, the loop strips the name to Items, and the substring from
                    // position 5 gives the index 12.
                    index = Convert.ToInt32(
                        propertyNames[i].Substring(s.Length,
                        propertyNames[i].Length - s.Length), 10);
                    info = current.GetType().GetProperty(s);
                    if (info == null)
                        return;
                }
                else
                    return;
            }

            // Each collection case returns before the final assignment, so the collection property
            // itself is never replaced.
            if (info.PropertyType.Equals(typeof(System.Windows.Forms.ListBox.ObjectCollection)) && value is string)
            {                
                ProcessListBoxItem((ListBox.ObjectCollection)info.GetValue(current, null), (string)value, index);
                return;
            }
            else if (info.PropertyType.Equals(typeof(System.Windows.Forms.ComboBox.ObjectCollection)) && value is string)
            {
                ProcessComboBoxItem((ComboBox.ObjectCollection)info.GetValue(current, null), (string)value, index);
                return;
            }
            else if (info.PropertyType.Equals(typeof(System.Windows.Forms.TreeNodeCollection)) && value is System.Windows.Forms.TreeNode)
            {
                ProcessTreeNode((System.Windows.Forms.TreeNodeCollection)info.GetValue(current, null), (System.Windows.Forms.TreeNode)value, index);
                return;
            }
            else if (info.PropertyType.Equals(typeof(System.Windows.Forms.ListViewGroupCollection)) && value is System.Windows.Forms.ListViewGroup)
            {
                ProcessListViewGroup((System.Windows.Forms.ListViewGroupCollection)info.GetValue(current, null), (System.Windows.Forms.ListViewGroup)value, index);
                return;
            }
            else if (info.PropertyType.Equals(typeof(ListView.ListViewItemCollection)) && value is ListViewItem)
            {
                ProcessListViewItem((ListView.ListViewItemCollection)info.GetValue(current, null), (ListViewItem)value, index);
                return;
            }
            else if (info.PropertyType == typeof(char) && value is string)
            {
                // A string assigned to a char property supplies its first character; an empty
                // string throws here.
                value = ((string)value)[0];
            }
            info.SetValue(current, value, null);
        }

        /// <summary>
        /// button1.Text gives button1, and a.b.c gives a.
        /// </summary>
        string ParseName(string value)
        {
            int index = value.IndexOf('.');
            // A name without a dot names no property
            return index < 0 ? value : value.Substring(0, index);
        }

        /// <summary>
        /// Returns everything after the first dot, so a.b.c gives b.c. Without a dot IndexOf
        /// returns -1, so the whole string comes back.
        /// </summary>
        string ParseProperty(string value)
        {
            int index = value.IndexOf('.');
            return value.Substring(index + 1);
        }

        /// <summary>
        /// The host sits at (5, 5) after LoadReader, so adding 10 leaves a 5 pixel margin on every
        /// side.
        /// </summary>
        public void ShowForm()
        {            
            this.Width = host.Width + 10;
            this.Height = host.Height + 10;
            host.Show();
        }
        /// <summary>
        /// Fills a collection property by calling a method on it that takes an array of components
        /// found by name. The element type comes from itemType, then itemType qualified with the
        /// first item's assembly name, else ToolStripItem for tool strip items, else the first
        /// item's runtime type. The method must accept exactly that array type, and names that
        /// resolve to nothing leave null entries.
        /// </summary>
        public void SetCollection(
            string componentName, 
            string propertyName,
            string methodName,
            string itemType,            
            string []itemNames)
        {
            if (itemNames == null || itemNames.Length == 0)
                return;

            Component component = this.FindControl(componentName);
            if (component == null)
                component = this.FindComponent(componentName);
            
            if (component == null)
                return;

            PropertyInfo foundInfo = component.GetType().GetProperty(propertyName);
            if (foundInfo == null)
                return;

            object owner = foundInfo.GetValue(component, null);
            if (owner == null)
                return;

            Component component0 = this.FindComponent(itemNames[0]);
            if (component0 == null)
                return;

            Type ownerType = null;

            if (itemType != null && itemType != "")
            {                                
                ownerType = Type.GetType(itemType);
                if (ownerType == null)
                {
                    // Possibly needs assembly name
                    itemType = itemType + ", " + component0.GetType().Assembly.FullName;
                    ownerType = Type.GetType(itemType);
                }
            }
            
            if (ownerType == null)
            {
                if (component0 is System.Windows.Forms.ToolStripItem)
                    ownerType = typeof(System.Windows.Forms.ToolStripItem);
                else
                    ownerType = component0.GetType();
            }
            // The cast to object[] relies on array covariance and holds only for reference element
            // types.
            object[] comps = (object[])Array.CreateInstance(ownerType, itemNames.Length);

            MethodInfo methodInfo = owner.GetType().GetMethod(
                methodName, 
                new Type[] { comps.GetType() });

            if (methodInfo == null)
                return;

            for (int i = 0; i < itemNames.Length; i++)
            {
                comps[i] = this.FindComponent(itemNames[i]);
            }
            methodInfo.Invoke(owner, new object[] { comps });
        }

        /// <summary>
        /// Loaded assemblies serve only as a fallback for type names that Type.GetType cannot
        /// resolve, so they must be loaded before the resources that need them.
        /// </summary>
        public void LoadAssembly(string fileName)
        {
            Assembly assembly = Assembly.LoadFrom(fileName);
            if (assembly != null)
            {
                assemblies.Add(assembly);
            }
        }

        /// <summary>
        /// The file stream is disposed after LoadReader has consumed and closed the reader;
        /// exceptions from the resx path reach the caller.
        /// </summary>
        public void LoadResx(string fileName)
        {
            using (var stream = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                this.LoadResx(stream);
        }

        public void LoadResx(System.IO.Stream stream)
        {
            this.LoadReader(
                new System.Resources.ResXResourceReader(stream));
        }

        public void LoadResources(string fileName)
        {
            using (var stream = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                this.LoadResources(stream);
        }

        /// <summary>
        /// Any exception from reading or rebuilding is shown in a message box and does not reach
        /// the caller.
        /// </summary>
        public void LoadResources(System.IO.Stream stream)
        {
            try
            {
                this.LoadReader(
                    new System.Resources.ResourceReader(stream));
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// A null or empty name clears the selection and hides the trackers.
        /// </summary>
        public void SelectControl(string controlName)
        {
            if (string.IsNullOrEmpty(controlName))
                this.Select(null);
            else
                this.Select(this.FindControl(controlName));
        }

        /// <summary>
        /// Moves every entry whose parent is component out of the flat list into its children, with
        /// parentless entries going to the root, then recurses. The index advances only when
        /// nothing is removed, so no entry is skipped. Entries whose parent never appears stay
        /// behind and are never created.
        /// </summary>
        void AddChildren(ResxComponent component, List<ResxComponent> components)
        {
            if (components.Count == 0)
                return;
            int i = 0;
            while ( i < components.Count)
            {
                ResxComponent child = components[i];
                if (component.name == child.parentName ||
                    (component.name == "$this" && child.parentName == null))
                {
                    component.components.Add(child);
                    components.Remove(child);
                }
                else
                {
                    i++;
                }
            }
            foreach (ResxComponent child in component.components)
            {
                AddChildren(child, components);
            }
        }

        /// <summary>
        /// Creates the tree depth first, parents before children, which lets AddComponent find each
        /// parent by name. Root properties go to the host. If creating a component throws, its
        /// properties and its whole subtree are skipped; a failing property is skipped on its own.
        /// </summary>
        void AddComponents(ResxComponent component)
        {
            if (component.name == "$this")
            {
                foreach (ResxProperty property in component.properties)
                {
                    try
                    {
                        this.SetFormProperty(property.name, property.value);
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
                    this.AddComponent(component.parentName, component.type, component.name);
                }
                catch
                {
                    return;
                }
                foreach (ResxProperty property in component.properties)
                {
                    try
                    {
                        this.SetComponentProperty(property.name, property.value);
                    }
                    catch
                    {
                    }
                }
            }

            foreach (ResxComponent child in component.components)
            {
                this.AddComponents(child);
            }
        }

        /// <summary>
        /// Orders siblings by ascending ZOrder at every level, and AddComponents adds them in that
        /// order.
        /// </summary>
        void SortComponents(ResxComponent component)
        {
            if (component.components.Count > 1)
            {
                component.components.Sort(
                    delegate(ResxComponent component1, ResxComponent component2)
                    {
                        return component1.zOrder - component2.zOrder;
                    });
            }

            foreach (ResxComponent child in component.components)
            {
                this.SortComponents(child);
            }
        }

        /// <summary>
        /// Rebuilds the edited form from a reader in stages. It enumerates the reader three times,
        /// for types, then parents, then properties, so the reader must allow repeated enumeration.
        /// It then closes the reader, replaces the host, installs a fresh key filter, builds the
        /// component tree, shows the host and selects it.
        /// </summary>
        public void LoadReader(System.Resources.IResourceReader reader)
        {
            // components maps names to entries for lookup, and list keeps them in reading order
            // for building the tree; the field of the same name is a separate collection.
            Hashtable components = new Hashtable();
            List<ResxComponent> list = new List<ResxComponent>();
            string menu = "";
            list.Clear();
            this.components.Clear();
            
            foreach (DictionaryEntry resource in reader)
            {
                string key = resource.Key.ToString();
                if (key.IndexOf(".Type") > 0)
                {
                    // A key such as >>button1.Type loses its first two characters and yields
                    // button1. The first Type entry for a name wins, and menu remembers a menu
                    // strip.
                    string name = this.ParseName(key.Substring(2));
                    ResxComponent component = new ResxComponent();
                    component.name = name;
                    component.type = resource.Value.ToString();
                    if (component.type.IndexOf("System.Windows.Forms.MenuStrip,") == 0)
                        menu = name;
                    if (!components.Contains(name))
                    {
                        components.Add(name, component);
                        list.Add(component);
                    }
                }
            }

            foreach (DictionaryEntry resource in reader)
            {
                string key = resource.Key.ToString();
                if (key.IndexOf(".Parent") > 0)
                {
                    string name = this.ParseName(key.Substring(2));
                    // Parent entries of the root and of the root's direct children are skipped,
                    // leaving parentName null so AddChildren attaches those children to the root.
                    if (name != "$this")
                    {
                        string parentName = resource.Value.ToString();
                        if (parentName != "$this")
                        {
                            ResxComponent component = (ResxComponent)components[name];
                            if (component != null)
                            {
                                component.parentName = parentName;
                            }
                        }
                    }
                }
            }

            foreach (DictionaryEntry entry in components)
            {                
                ResxComponent component = (ResxComponent)entry.Value;
                // Only tool strip items have no parent entry: a ToolStrip on the form keeps it, and
                // with no menu strip the items stay on the form.
                if (component.parentName == null && menu != "")
                {
                    // Type.GetType returns null for a type it cannot resolve, and
                    // IsAssignableFrom(null) is false, so such tool strip types count as
                    // non-controls and also move onto the menu strip.
                    if (component.type.IndexOf("System.Windows.Forms.ToolStrip") == 0 &&
                        !typeof(Control).IsAssignableFrom(Type.GetType(component.type)))
                        component.parentName = menu;
                }
            }

            foreach (DictionaryEntry resource in reader)
            {
                string key = resource.Key.ToString();
                
                if (key.IndexOf(">>") >= 0)
                {
                    key = key.Remove(0, 2);
                    // >>contextMenuStrip1.ZOrder (context &zorder)
                    // >>contextMenuStrip1.MenuItems.ZOrder (item zorder)                    
                    string componentName = ParseName(key);
                    string propertyName = ParseProperty(key);                    
                    if (propertyName == "ZOrder")
                    {
                        string value = resource.Value.ToString();
                        ResxComponent component = (ResxComponent)components[componentName];
                        int zOrder;
                        if (Int32.TryParse(value, out zOrder))
                            component.zOrder = zOrder;
                    }

                }
                else
                {
                    // Keys without >> have the form name.Property and are stored only for
                    // components that have a Type entry.
                    string componentName = ParseName(key);
                    string propertyName = ParseProperty(key);
                    ResxComponent component = (ResxComponent)components[componentName];
                    if (component != null)
                    {
                        component.Add(new ResxProperty(propertyName, resource.Value));
                    }
                }
            }
            // The reader is closed here, so the caller cannot enumerate it again.
            reader.Close();

            // Remove previous content
            if (this.host != null)
            {
                this.Controls.Remove(this.host);
                this.host.Dispose();
            }
            this.host = null;

            foreach (DictionaryEntry entry in components)
            {
                ResxComponent component = (ResxComponent)entry.Value;
                if (component.name == "$this")
                {                    
                    this.host = CreateHost(component.type);                    
                    break;
                }
            }
            if (this.host == null)
            {
                this.host = new Form();
            }

            this.host.Left = 5;
            this.host.Top = 5;

            // A Form must stop being top level before it can be added as a child control.
            if (this.host is Form)
            {
                ((Form)this.host).TopLevel = false;
            }
            this.Controls.Add(this.host);

            InitializeControl(this.host);
            // The previous filter is removed before the new one is added, so a single
            // CaptureEvents instance delivers key messages after repeated loads.
            if (this.capturedEvents != null)
                Application.RemoveMessageFilter(this.capturedEvents);
            this.capturedEvents = new CaptureEvents();            
            this.capturedEvents.KeyMessageReceived += new CaptureEvents.KeyEvent(HandleKeyEvent);
            Application.AddMessageFilter(this.capturedEvents);
            interceptWindow = new InterceptWindow(this.host);
            // The root is taken out of the flat list before AddChildren so it is not attached to
            // itself.
            ResxComponent root = list.Find(delegate(ResxComponent component)
            {
                return component.name == "$this";
            });
            if (root != null)
            {
                list.Remove(root);
                this.AddChildren(root, list);
                this.SortComponents(root);
                this.AddComponents(root);
            }
            this.ShowForm();
            // Selecting the host attaches the trackers to it and raises OnSelectControl.
            this.Select(this.host);
        }

        /// <summary>
        /// The form or control being edited. Every LoadReader call disposes it and replaces it, and
        /// most methods use it without a null check.
        /// </summary>
        Control host = null;
        /// <summary>
        /// Non-control components created from the resources, found by Name in FindComponent and
        /// cleared on each load.
        /// </summary>
        ArrayList components = new ArrayList();
        InterceptWindow interceptWindow;
        ArrayList assemblies = new ArrayList();
        /// <summary>
        /// Last object created by AddComponent or AddComponentToForm, targeted by
        /// SetComponentProperty and returned by FindControl for an empty name.
        /// </summary>
        System.ComponentModel.Component activeComponent = null;
        /// <summary>
        /// Control the trackers are attached to and that the arrow keys act on; null when nothing
        /// is selected.
        /// </summary>
        Control selected = null;
        /// <summary>
        /// One tracker per TrackerKind, indexed by the enum's integer value, so every kind's value
        /// must lie between 0 and 7.
        /// </summary>
        Tracker[] trackers = new Tracker[8];
        /// <summary>
        /// Message filter feeding HandleKeyEvent, replaced on every load.
        /// </summary>
        CaptureEvents capturedEvents;
        /// <summary>
        /// True between a left button down and up in HandleMouseEvent; only then do mouse moves
        /// raise OnMoveControl.
        /// </summary>
        bool tracking = false;
    }
}
