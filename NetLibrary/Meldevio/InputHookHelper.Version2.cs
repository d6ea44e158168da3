using System;
using System.Windows.Input;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Meldevio
{
  /// <summary>
  /// Installs WinForms mouse and keyboard hooks for the current thread.
  /// </summary>
  public class InputHookHelper : IDisposable
  {
    // Must keep the delegates to prevent garbage collection.
    // If garbage collected, the app crashes with AccessViolationException.
    private HookProc msProc, kbProc;

    private bool disposedValue;

    ~InputHookHelper()
    {
      Dispose(false);
    }

    protected virtual void Dispose(bool disposing)
    {
      if (!disposedValue)
      {
        UninstallHooks();
        disposedValue = true;
      }
    }

    public void Dispose()
    {
      // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
      Dispose(disposing: true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The delegates are created once here and kept in fields, so the instances handed to
    /// SetWindowsHookEx stay reachable for as long as the hooks are installed.
    /// </summary>
    public InputHookHelper()
    {
      msProc = new HookProc(MouseProc);
      kbProc = new HookProc(KeyboardProc);
    }

    public IntPtr MouseHook { get; private set; } = IntPtr.Zero;
    public IntPtr KeyboardHook { get; private set; } = IntPtr.Zero;

    /// <summary>
    /// Installs each hook only while its handle is zero, so a second call adds no duplicate hook.
    /// Both hooks only see messages for the calling thread.
    /// </summary>
    public void InstallHooks()
    {
      if (MouseHook == IntPtr.Zero)
        MouseHook = NativeMethods.SetWindowsHookEx(
          HookType.Mouse, msProc, IntPtr.Zero, NativeMethods.GetCurrentThreadId()
        );

      if (KeyboardHook == IntPtr.Zero)
        KeyboardHook = NativeMethods.SetWindowsHookEx(
          HookType.Keyboard, kbProc, IntPtr.Zero, NativeMethods.GetCurrentThreadId()
        );
    }

    public void UninstallHooks()
    {
      NativeMethods.UnhookWindowsHookEx(MouseHook);
      NativeMethods.UnhookWindowsHookEx(KeyboardHook);
      MouseHook = IntPtr.Zero;
      KeyboardHook = IntPtr.Zero;
    }

    /// <summary>
    /// GetKeyState returns 16 bits, so shifting right by 15 leaves only the top bit, which is set
    /// while the key is down. For example, 0x8000 gives 1 and 0x0001 gives 0.
    /// </summary>
    private bool IsKeyDown(uint value)
    {
      return (value >> 15) != 0;
    }

    /// <summary>
    /// Builds the same MK_* flags a mouse window message carries in wParam. For example, the left
    /// button with Shift held gives 0x0001 + 0x0004 = 0x0005.
    /// </summary>
    public int GetKeyStates()
    {
      int flags = 0;
      if (IsKeyDown(NativeMethods.GetKeyState(0x01))) flags += 0x0001; // MK_LBUTTON
      if (IsKeyDown(NativeMethods.GetKeyState(0x02))) flags += 0x0002; // MK_RBUTTON
      if (IsKeyDown(NativeMethods.GetKeyState(0x10))) flags += 0x0004; // MK_SHIFT
      if (IsKeyDown(NativeMethods.GetKeyState(0x11))) flags += 0x0008; // MK_CONTROL
      if (IsKeyDown(NativeMethods.GetKeyState(0x04))) flags += 0x0010; // MK_MBUTTON
      if (IsKeyDown(NativeMethods.GetKeyState(0x05))) flags += 0x0020; // MK_XBUTTON1
      if (IsKeyDown(NativeMethods.GetKeyState(0x06))) flags += 0x0040; // MK_XBUTTON2
      return flags;
    }

    private IntPtr MouseProc(int nCode, UIntPtr wParam, IntPtr lParam)
    {
      // A negative nCode means the message must be passed on without being processed.
      if (nCode >= 0)
      {
        MouseHookStruct mouseHookStruct = (MouseHookStruct)Marshal.PtrToStructure(
            lParam, typeof(MouseHookStruct)
        );

        // This is null when the window belongs to no WinForms Control.
        Control control = Control.FromHandle(mouseHookStruct.hwnd);

        MouseMessage?.Invoke(
          this,
          new MouseMessageEventArgs(
            (MouseMessage)(uint)wParam, GetKeyStates(), mouseHookStruct.pt, control
          )
        );
      }

      // Always forwarded, so subscribers observe messages but cannot swallow them.
      return NativeMethods.CallNextHookEx(IntPtr.Zero, nCode, wParam, lParam);
    }

    public event EventHandler<MouseMessageEventArgs> MouseMessage;

    private IntPtr KeyboardProc(int nCode, UIntPtr wParam, IntPtr lParam)
    {
      if (nCode >= 0)
      {
        // wParam holds the key code. Bit 31 of lParam is set when the key is released and bit 29
        // while Alt is held, which give the WM_KEYUP and WM_SYSKEYDOWN kinds.
        long flags = lParam.ToInt64();
        KeyboardMessage?.Invoke(
          this,
          new KeyboardMessageEventArgs(
            (KeyboardMessage)((int)Meldevio.KeyboardMessage.KeyDown + ((flags >> 31) & 1) + ((flags >> 29) & 1) * 4), lParam
          )
        );
      }

      return NativeMethods.CallNextHookEx(IntPtr.Zero, nCode, wParam, lParam);
    }

    public event EventHandler<KeyboardMessageEventArgs> KeyboardMessage;
  }
}
