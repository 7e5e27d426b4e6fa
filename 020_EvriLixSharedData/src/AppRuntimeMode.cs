namespace EvriLix.Shared.Data;

public enum AppRuntimeMode
{
    /// <summary>
    /// V3 is 0, so an unset field reads as V3.
    /// </summary>
    V3,
    V4,
    Migration,
    Simulator,

    // The same modes under the names that other versions' callers read and set.
    Production = V3, Prod = V3, NormalMode = V3, Legacy = V3, Version3 = V3, Standalone = V3,
    Version4 = V4, V4MainApp = V4, NlFileProvider = V4, User = V4, TrustedLocations = V4,
    MigrationMode = Migration,
    V4Installer = Simulator, CloudSafe = Simulator, MSIX = Simulator
}
