namespace EvriLix.Application.InputSimulation {
  /// <summary>
  /// One event for the native SendInput: Type says which view of Data is meant (1 is the keyboard).
  /// </summary>
  internal struct INPUT
  {
    public uint Type;
    public MOUSEKEYBDHARDWAREINPUT Data;
  }
}
