namespace EvriLix.Shared.Contracts.V4;

public interface IRalveRiaUtils
{
    /// <summary>
    /// Deliberately crashes ralveRia, for debugging only.
    /// </summary>
    Task CrashForDebug();
}
