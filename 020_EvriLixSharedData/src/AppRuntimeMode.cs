namespace EvriLix.Shared.Data;

public enum AppRuntimeMode
{
    /// <summary>
    /// V3 is 0, so an unset field reads as V3.
    /// </summary>
    V3,
    V4,
    Migration
}
