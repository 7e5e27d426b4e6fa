/*
 * Managed copy of the Win32 MOUSEINPUT structure; its sequential field order sets the memory
 * layout.
 */
namespace EvriLix.Application.InputSimulation {
  internal struct MOUSEINPUT
  {
    public int X;
    public int Y;
    public uint MouseData;
    public uint Flags;
    public uint Time;
    public nint ExtraInfo;
  }
}
