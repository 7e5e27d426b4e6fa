namespace EvriLix.Application.InputSimulation {
  /// <summary>
  /// The virtual-key codes that the app simulates.
  /// </summary>
  public enum KeyCode : ushort
  {
    BACKSPACE = 0x08,
    SPACE_BAR = 0x20,
    LEFT = 0x25,
    KEY_N = 0x4E,
    ALT = 0x12,
  };
}
