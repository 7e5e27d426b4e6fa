/*
 * Explicit layout puts hardware, keyboard and mouse input all at offset zero, forming a union like
 * the Win32 INPUT union, so only one member is meaningful at a time.
 */
using System.Runtime.InteropServices;

namespace EvriLix.Application.InputSimulation {

  [StructLayout(LayoutKind.Explicit)]
  internal struct MOUSEKEYBDHARDWAREINPUT
  {
    [FieldOffset(0)]
    public HARDWAREINPUT Hardware;

    [FieldOffset(0)]
    public KEYBDINPUT Keyboard;

    [FieldOffset(0)]
    public MOUSEINPUT Mouse;
  }
}
