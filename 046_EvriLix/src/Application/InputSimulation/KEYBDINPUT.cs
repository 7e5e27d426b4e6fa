namespace EvriLix.Application.InputSimulation {
  /// <summary>
  /// Field order and types follow the native keyboard input layout; Flags takes KeyEvent bits.
  /// </summary>
  internal struct KEYBDINPUT
  {
    public ushort KeyCode;
    public ushort Scan;
    public uint Flags;
    public uint Time;
    public nint ExtraInfo;
  }
}
