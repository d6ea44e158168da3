/*
 * Declares the select, move and resize notifications, keyed by control name, both as .NET
 * delegates and as a dispatch-only COM interface whose members carry the fixed dispatch ids 1 to
 * 3.
 */
using System.Runtime.InteropServices;

namespace NetLibrary
{
    public delegate void SelectDelegate(string controlName);
    public delegate void MoveDelegate(string controlName, int x, int y);
    public delegate void ResizeDelegate(string controlName, int width, int height);

    [GuidAttribute("5FF667DB-9B58-4CF6-8911-4B83311FC5E8")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComVisible(true)]
    public interface LayoutEvents
    {
        [DispId(1)] void Select(string controlName);
        [DispId(2)] void Move(string controlName, int x, int y);
        [DispId(3)] void Resize(string controlName, int width, int height);
    }
}
