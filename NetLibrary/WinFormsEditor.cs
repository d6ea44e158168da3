/*
 * Wraps a form-layout editor control for COM clients. It creates the control, passes position,
 * size, grid and lock settings through to it, and relays its select, move and resize notifications
 * as COM events carrying the control name and coordinates. Each load and set method catches every
 * exception, stores message and stack trace in Error, and returns false. Callers should check the
 * return value and then read Error. Byte data arrives as a raw address and a length and is copied
 * into a managed stream before the editor sees it.
 */
using Meldevio.WindowsForms.Editor;
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace NetLibrary
{
    /// <summary>
    /// Each instance owns one editor control, whose native window handle is returned by
    /// GetContainer.
    /// </summary>
    [
        // Class must have ComVisible (true) so we can use it in unmanaged code
        ComVisible(true),
        // Component must have unique GUID
        Guid("68B6BF09-14E2-4CD8-BF82-5A07C0C84CA8"),
        // Auto dual makes event to work in VisualBasic 6.0. The interface is exposed to unmanaged code which creates the methods automatically.
        ClassInterface(ClassInterfaceType.AutoDual),
        // Event sources are instances of c++ interface 
        ComSourceInterfaces(typeof(LayoutEvents))
    ]
    public class WinFormsEditor
    {
        /// <summary>
        /// Created in the constructor and never replaced, so all properties and events refer to
        /// this one control.
        /// </summary>
        EditorControl editor;

        public string Error { get; private set; }

        public WinFormsEditor()
        {
            // The 300 by 300 size holds until the client sets ContainerWidth or ContainerHeight.
            editor = new EditorControl();
            editor.Width = 300;
            editor.Height = 300;

            // These subscriptions turn editor notifications into the COM events declared below.
            editor.OnSelectControl += ControlSelected;
            editor.OnMoveControl += ControlMoved;
            editor.OnResizeControl += ControlResized;
        }

        /// <summary>
        /// Raised with the selected control's name, or "" when the editor surface itself or nothing
        /// is selected.
        /// </summary>
        public event SelectDelegate Select;

        private string GetControlName(Control control)
        {
            // Null and the editor surface both map to "", so clients see one value for "no child
            // control".
            if (control == null || control == editor)
                return "";
            else
                return control.Name;
        }

        private void ControlSelected(Control control)
        {
            Select?.Invoke(GetControlName(control));
        }

        public event MoveDelegate Move;

        private void ControlMoved(Control control)
        {
            // Location is relative to the control's parent, so the reported X and Y are parent
            // coordinates.
            Move?.Invoke(GetControlName(control), control.Location.X, control.Location.Y);
        }

        public event ResizeDelegate Resize;

        private void ControlResized(Control control)
        {
            // For a Form the client area is reported, excluding border and caption; other controls
            // report their outer size.
            if (control is Form)
                Resize?.Invoke(GetControlName(control),control.ClientSize.Width, control.ClientSize.Height);
            else
                Resize?.Invoke(GetControlName(control), control.Size.Width, control.Size.Height);
        }

        /// <summary>
        /// These three raise their events with an empty name and zero values, independent of any
        /// editor activity.
        /// </summary>
        public void CauseSelectEvent()
        {
            Select?.Invoke("");
        }

        public void CauseMoveEvent()
        {
            Move?.Invoke("", 0, 0);
        }

        public void CauseResizeEvent()
        {
            Resize?.Invoke("", 0, 0);
        }

        /// <summary>
        /// Treats value as a memory address and copies length bytes into a new array, so the
        /// returned stream no longer depends on the caller's memory. That memory must be valid for
        /// length bytes during the call, and a zero length yields an empty stream.
        /// </summary>
        private Stream PointerToStream(long value, int length)
        {
            IntPtr ptr = new IntPtr(value);
            byte[] data = new byte[length];
            Marshal.Copy(ptr, data, 0, length);
            return new MemoryStream(data);
        }

        #region Public Methods

        /// <summary>
        /// Reading Handle creates the editor's native window if it does not exist yet.
        /// </summary>
        public IntPtr GetContainer()
        {
            return editor.Handle;
        }

        /// <summary>
        /// This and the following properties pass straight through to the editor without checks of
        /// their own.
        /// </summary>
        public int Left
        {
            set
            {
                editor.Left = value;
            }
            get
            {
                return editor.Left;
            }
        }

        public int Top
        {
            set
            {
                editor.Top = value;
            }
            get
            {
                return editor.Top;
            }
        }

        public int ContainerWidth
        {
            set
            {
                editor.Width = value;
            }
            get
            {
                return editor.Width;
            }
        }

        public int ContainerHeight
        {
            set
            {
                editor.Height = value;
            }
            get
            {
                return editor.Height;
            }
        }

        public int GridSizeX
        {
            set
            {
                editor.GridSizeX = value;
            }
            get
            {
                return editor.GridSizeX;
            }
        }

        public int GridSizeY
        {
            set
            {
                editor.GridSizeY = value;
            }
            get
            {
                return editor.GridSizeY;
            }
        }

        public bool Locked
        {
            set
            {
                editor.Locked = value;
            }
            get
            {
                return editor.Locked;
            }
        }

        public bool SnapToGrid
        {
            set
            {
                editor.SnapToGrid = value;
            }
            get
            {
                return editor.SnapToGrid;
            }
        }

        public bool ShowGrid
        {
            set
            {
                editor.ShowGrid = value;
            }
            get
            {
                return editor.ShowGrid;
            }
        }

        /// <summary>
        /// Returns false with Error set if the editor throws while loading.
        /// </summary>
        public bool LoadAssembly(string fileName)
        {
            ClearError();
            try
            {
                editor.LoadAssembly(fileName);
                return true;                
            }
            catch (Exception ex)
            {
                SetException(ex);
                return false;
            }            
        }

        /// <summary>
        /// value is the address of length bytes of RESX data, copied before the editor reads it.
        /// </summary>
        public bool LoadResx(long value, int length)
        {
            ClearError();
            try
            {
                editor.LoadResx(PointerToStream(value, length));
                return true;
            }
            catch (Exception ex)
            {
                SetException(ex);
                return false;
            }            
        }

        /// <summary>
        /// Same address and length contract as LoadResx, for binary resource data.
        /// </summary>
        public bool LoadResources(long value, int length)
        {
            ClearError();
            try
            {
                editor.LoadResources(PointerToStream(value, length));
                return true;
            }
            catch (Exception ex)
            {
                SetException(ex);
                return false;
            }          
        }

        /// <summary>
        /// items is a semicolon-separated list: "One;Two;" becomes "One", "Two" and an empty last
        /// item, while null is passed on as null.
        /// </summary>
        public bool SetCollection(string componentName, string propertyName, string methodName, string itemType, string items)
        {
            ClearError();
            try
            {
                editor.SetCollection(componentName, propertyName, methodName, itemType, StringToStrings(items));
                return true;
            }
            catch (Exception ex)
            {
                SetException(ex);
                return false;
            }
        }

        /// <summary>
        /// The typed Set methods all route to the same editor call with a differently typed value;
        /// the editor interprets context to find the target property.
        /// </summary>
        public bool SetStringProperty(string context, string value)
        {
            ClearError();
            try
            {
                editor.SetContextProperty(context, value);
                return true;
            }
            catch (Exception ex)
            {
                SetException(ex);
                return false;
            }
        }

        public bool SetIntegerProperty(string context, int value)
        {
            ClearError();
            try
            {
                editor.SetContextProperty(context, value);
                return true;
            }
            catch (Exception ex)
            {
                SetException(ex);
                return false;
            }
        }

        public bool SetBooleanProperty(string context, bool value)
        {
            ClearError();
            try
            {
                editor.SetContextProperty(context, value);
                return true;
            }
            catch (Exception ex)
            {
                SetException(ex);
                return false;
            }
        }

        public bool SetSizeProperty(string context, int width, int height)
        {
            ClearError();
            try
            {
                editor.SetContextProperty(context, new Size(width, height));
                return true;
            }
            catch (Exception ex)
            {
                SetException(ex);
                return false;
            }
        }

        public bool SetPointProperty(string context, int x, int y)
        {
            ClearError();
            try
            {
                editor.SetContextProperty(context, new Point(x, y));
                return true;
            }
            catch (Exception ex)
            {
                SetException(ex);
                return false;
            }
        }
         
        /// <summary>
        /// Builds an opaque colour; a component outside 0 to 255 makes FromArgb throw, which is
        /// reported through Error.
        /// </summary>
        public bool SetColorProperty(string context, int red, int green, int blue)
        {
            ClearError();
            try
            {
                editor.SetContextProperty(context, Color.FromArgb(red, green, blue));
                return true;
            }
            catch (Exception ex)
            {
                SetException(ex);
                return false;
            }
        }
            
        /// <summary>
        /// The integer is cast to KnownColor with no range check here.
        /// </summary>
        public bool SetKnownColorProperty(string context, int value)
        {
            ClearError();
            try
            {
                editor.SetContextProperty(context, Color.FromKnownColor((KnownColor)value));
                return true;
            }
            catch (Exception ex)
            {
                SetException(ex);
                return false;
            }
        }

        /// <summary>
        /// The bitmap keeps using its source stream, and the MemoryStream is not disposed here, so
        /// the image stays readable after the call.
        /// </summary>
        public bool SetImageProperty(string context, long value, int length)
        {
            ClearError();
            try
            {                
                editor.SetContextProperty(context, new Bitmap(PointerToStream(value, length)));
                return true;
            }
            catch (Exception ex)
            {
                SetException(ex);
                return false;
            }            
        }

        public bool SelectControl(string controlName)
        {
            ClearError();
            try
            {
                editor.SelectControl(controlName);
                return true;
            }
            catch (Exception ex)
            {
                SetException(ex);
                return false;
            }
        }

        #endregion Public Methods

        #region Helper methods

        /// <summary>
        /// Splits on ';' and keeps empty pieces; null returns null rather than an empty array.
        /// </summary>
        private string[] StringToStrings(string value)
        {
            return value?.Split(';');
        }

        /// <summary>
        /// Stores the message and the stack trace on separate lines for the COM client to read.
        /// </summary>
        private void SetException(Exception e)
        {
            Error = e.Message + Environment.NewLine + e.StackTrace;
        }

        /// <summary>
        /// Every public operation calls this first, so Error describes only the most recent call.
        /// </summary>
        private void ClearError()
        {
            Error = "";
        }

        #endregion Helper methods
    }
}
