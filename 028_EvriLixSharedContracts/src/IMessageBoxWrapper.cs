/*
 * Shows message boxes for sync root and migration failures.
 */
using System.Diagnostics.CodeAnalysis;

namespace EvriLix.Shared.Contracts;

public interface IMessageBoxWrapper
{
    void ShowSyncRootConnectingFailure();

    void ShowSyncRootDisconnectingFailure();

    void ShowSyncRootPathFailure();

    void ShowMigrationError(string detail);

    /// <summary>
    /// DoesNotReturn tells the compiler that code after this call is unreachable.
    /// </summary>
    [DoesNotReturn]
    void ShowErrorAndQuit(string text, string caption);
}
