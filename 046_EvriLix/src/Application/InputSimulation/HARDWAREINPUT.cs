namespace EvriLix.Application.InputSimulation {
  /// <summary>
  /// Field order and types follow the native hardware input layout.
  /// </summary>
  internal struct HARDWAREINPUT
  {
    public uint Msg;
    public ushort ParamL;
    public ushort ParamH;
  }
}
