namespace Meldevio
{
    /// <summary>
    /// Windows virtual-key codes of the mouse buttons and modifier keys read by GetKeyStates.
    /// </summary>
    public enum KeyCode
    {
        VK_LBUTTON = 0x01,
        VK_RBUTTON = 0x02,
        VK_MBUTTON = 0x04,
        VK_XBUTTON1 = 0x05,
        VK_XBUTTON2 = 0x06,
        VK_SHIFT = 0x10,
        VK_CONTROL = 0x11
    }

    /// <summary>
    /// Button and key flags of a mouse message's MK_ value, as GetKeyStates builds it.
    /// </summary>
    public static class MK
    {
        public const int LBUTTON = 0x0001; // MK_LBUTTON
        public const int CONTROL = 0x0008; // MK_CONTROL
    }
}
