using System;
using System.Runtime.InteropServices;

namespace NetLibrary
{
    public delegate void SelectDelegate(string controlName);
    public delegate void MoveDelegate(string controlName, int x, int y);
    public delegate void ResizeDelegate(string controlName, int width, int height);

    /// <summary>
    /// Hosts bind to the GUID and DispIds, so changing either breaks hosts that are already
    /// compiled against this event interface.
    /// </summary>
    [ComVisible(true)]
    [Guid("F5AEFAC2-11C5-40BC-B23B-341E986A83E9")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface LayoutEvents
    {
        /// <summary>
        /// Each DispId must stay unique and fixed, because late-bound hosts dispatch events by
        /// number, not by name.
        /// </summary>
        [DispId(1)]
        void Select(string controlName);

        [DispId(2)]
        void Move(string controlName, int x, int y);

        [DispId(3)]
        void Resize(string controlName, int width, int height);
    }

    /// <summary>
    /// Dual interface: member order sets vtable slots for early-bound hosts, so insert new members
    /// only at the end.
    /// </summary>
    [ComVisible(true)]
    [Guid("7FF8EA84-F6B7-4033-8FFC-07CB781975C9")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IWinFormsEditor
    {
        int Left { get; set; }
        int Top { get; set; }
        int ContainerWidth { get; set; }
        int ContainerHeight { get; set; }

        int GridSizeX { get; set; }
        int GridSizeY { get; set; }
        Boolean Locked { get; set; }
        Boolean SnapToGrid { get; set; }
        Boolean ShowGrid { get; set; }

        string Error { get; }

        /// <summary>
        /// Handles and addresses cross COM as 64-bit long, so the value fits a pointer on both
        /// 32-bit and 64-bit processes.
        /// </summary>
        long GetContainer();

        Boolean LoadAssembly(string fileName);
        /// <summary>
        /// The value is a memory address in the caller's process and length is the byte count; the
        /// buffer must stay valid for the whole call.
        /// </summary>
        Boolean LoadResx(long value, int length);
        Boolean LoadResources(long value, int length);
        Boolean SetCollection(string componentName, string propertyName, string methodName, string itemType, string items);
        /// <summary>
        /// Setters report failure by returning false rather than throwing, and the reason is read
        /// from Error afterwards.
        /// </summary>
        Boolean SetStringProperty(string context, string value);
        Boolean SetIntegerProperty(string context, int value);
        Boolean SetBooleanProperty(string context, Boolean value);
        Boolean SetSizeProperty(string context, int width, int height);
        Boolean SetPointProperty(string context, int x, int y);
        Boolean SetColorProperty(string context, int red, int green, int blue);
        Boolean SetKnownColorProperty(string context, int value);
        Boolean SetImageProperty(string context, long value, int length);

        Boolean SelectControl(string controlName);

        /// <summary>
        /// These let the host request a notification on demand instead of waiting for a user edit.
        /// </summary>
        void CauseSelectEvent();
        void CauseMoveEvent();
        void CauseResizeEvent();
    }

    /// <summary>
    /// As a dual interface, its member order is part of the binary contract with the host.
    /// </summary>
    [ComVisible(true)]
    [Guid("E49F81FB-43FA-440B-A23C-A07507CD8839")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IWpfEditor
    {
        Boolean IsWindow();
        long GetContainerHandle();
        /// <summary>
        /// The handle arrives as long and must be a window handle valid in this process's desktop
        /// session.
        /// </summary>
        void SetParentHandle(long handle);

        void LoadAssembly(string fileName);
        string XamlData { set; }

        int Left { get; set; }
        int Top { get; set; }
        int ContainerWidth { get; set; }
        int ContainerHeight { get; set; }

        string Error { get; }

        Boolean ExtractBaml(string assemblyFileName, string resourceName, string fileName);
        void LoadBaml(string assemblyFileName, string resourceName, long value, int length);
    }

}
