/*
 * Carries data from the mouse and keyboard hooks to event subscribers, and declares the user32 and
 * kernel32 entry points used to install, chain and remove thread hooks and to read key state.
 * InputHookHelper builds both event-args types inside its hook procedures and raises them through
 * its events.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;

namespace Meldevio
{
  public class MouseMessageEventArgs : EventArgs
  {
    public MouseMessage MessageType { get; private set; }

    /// <summary>
    /// Holds the MK_* bit mask built by InputHookHelper.GetKeyStates, not the raw hook wParam; for
    /// example, Shift plus the left button gives 0x0001 + 0x0004 = 0x0005.
    /// </summary>
    public int WParam { get; private set; }

    public HookPoint Point { get; private set; }

    /// <summary>
    /// Null when the hooked window handle belongs to no WinForms control.
    /// </summary>
    public Control Control { get; private set; }

    public MouseMessageEventArgs(MouseMessage messageType, int wParam, HookPoint point, Control control)
    {
      MessageType = messageType;
      WParam = wParam;
      Point = point;
      Control = control;
    }

  }

  public class KeyboardMessageEventArgs : EventArgs
  {
    public KeyboardMessage MessageType { get; private set; }

    /// <summary>
    /// Raw keystroke flags word, left for subscribers to decode.
    /// </summary>
    public IntPtr LParam { get; private set; }

    public KeyboardMessageEventArgs(KeyboardMessage keyboardMessage, IntPtr lParam)
    {
      MessageType = keyboardMessage;
      LParam = lParam;
    }

  }

  class NativeMethods
  {
    /// <summary>
    /// Returns IntPtr.Zero on failure, which InstallHooks treats as not installed, so a later call
    /// tries again.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "SetWindowsHookEx")] 
    internal static extern IntPtr SetWindowsHookEx(
      HookType idHook,
      HookProc lpfn,
      IntPtr hMod,
      uint dwThreadId
    );

    [DllImport("user32.dll", EntryPoint = "UnhookWindowsHookEx")]
    internal static extern int UnhookWindowsHookEx(IntPtr hHook);

    [DllImport("user32.dll", EntryPoint = "CallNextHookEx")]
    internal static extern IntPtr CallNextHookEx(IntPtr hHook, int nCode, UIntPtr wParam, IntPtr lParam);

    /// <summary>
    /// Declared as UInt16 so the key-down flag lands in bit 15, the bit IsKeyDown tests.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "GetKeyState")]
    internal static extern UInt16 GetKeyState(int nVirtKey);

    [DllImport("kernel32.dll", EntryPoint = "GetLastError")]
    internal static extern uint GetLastError();

    [DllImport("kernel32.dll", EntryPoint = "GetCurrentThreadId")]
    internal static extern uint GetCurrentThreadId();

  }

}
