namespace Meldevio
{
    /// <summary>
    /// This enumeration values define the avaiable keyboard messages.
    /// </summary>
    public enum KeyboardMessage
    {
        /// <summary>
        /// Values are the Windows keyboard message identifiers.
        /// </summary>
        KeyDown = 0x0100,
        KeyUp = 0x0101,
        SysKeyDown = 0x0104,
        SysKeyUp = 0x0105
    }
}
