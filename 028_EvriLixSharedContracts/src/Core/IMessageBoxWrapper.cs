using System.Diagnostics.CodeAnalysis;

namespace EvriLix.Shared.Contracts.Core;

/// <summary>
/// Wrapper for system message boxes that work in all 3 app modes.
/// </summary>
public interface IMessageBoxWrapper
{
    /// <summary>
    /// Shown methods must work whatever mode the app is running in.
    /// </summary>
    void ShowSyncRootConnectingFailure();

    void ShowSyncRootDisconnectingFailure();

    void ShowSyncRootPathFailure();

    void ShowMigrationError(string? detail);

    /// <summary>
    /// Never returns, so code after it is unreachable.
    /// </summary>
    [DoesNotReturn]
    void ShowErrorAndQuit(string text, string caption);
}
