/*
 * Shows modal error boxes for sync-root and migration failures, using translated text except for
 * the migration detail and the caller-given quit message. One variant ends the process once the
 * box closes.
 */
using EvriLix.Resources;
using EvriLix.Shared.Contracts;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace EvriLix.Core;

// EvriLix.MessageBox, a namespace of the app, would hide the WPF message box here.
using MessageBox = System.Windows.MessageBox;

internal class MessageBoxWrapper : IMessageBoxWrapper
{
    public void ShowSyncRootPathFailure()
    {
        MessageBox.Show(Translations.SyncRootPathError, Translations.EvriLixLabel, MessageBoxButton.OK, MessageBoxImage.Error);
    }

    public void ShowSyncRootConnectingFailure()
    {
        MessageBox.Show(Translations.SyncRootConnectionError, Translations.EvriLixLabel, MessageBoxButton.OK, MessageBoxImage.Error);
    }

    public void ShowSyncRootDisconnectingFailure()
    {
        MessageBox.Show(Translations.SyncRootDisconnectionError, Translations.EvriLixLabel, MessageBoxButton.OK, MessageBoxImage.Error);
    }

    public void ShowMigrationError(string detail)
    {
        // The detail is shown as passed, and the caption is a fixed string rather than a
        // translation.
        MessageBox.Show(detail, "EvriLix Migration Error", MessageBoxButton.OK, MessageBoxImage.Error);
    }

    [DoesNotReturn]
    public void ShowErrorAndQuit(string text, string caption)
    {
        MessageBox.Show(text, caption, MessageBoxButton.OK, MessageBoxImage.Error);
        // This runs only after the user closes the modal box, and exits with code 1. DoesNotReturn
        // lets flow analysis treat code after a call as unreachable.
        Environment.Exit(1);
    }
}
