/*
 * Shows modal error dialogs with an OK button through WPF's MessageBox, using translated texts for
 * the sync root failures. Each call blocks until the user dismisses the dialog.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using EvriLix.Resources.LanguageTranslations;
using EvriLix.Shared.Contracts.Core;

namespace EvriLix.Core.Services;
internal class MessageBoxWrapper : IMessageBoxWrapper
{
    public void ShowSyncRootPathFailure()
    {
        MessageBox.Show(
            Translations.SyncRootPathError,
            Translations.EvriLixLabel,
            MessageBoxButton.OK,
            MessageBoxImage.Error
        );
    }

    public void ShowSyncRootConnectingFailure()
    {
        MessageBox.Show(
            Translations.SyncRootConnectionError,
            Translations.EvriLixLabel,
            MessageBoxButton.OK,
            MessageBoxImage.Error
        );
    }

    public void ShowSyncRootDisconnectingFailure()
    {
        MessageBox.Show(
            Translations.SyncRootDisconnectionError,
            Translations.EvriLixLabel,
            MessageBoxButton.OK,
            MessageBoxImage.Error
        );
    }

    /// <summary>
    /// The message comes from the caller, and the caption is a fixed, untranslated string.
    /// </summary>
    public void ShowMigrationError(string detail)
    {
        MessageBox.Show(
            detail,
            "EvriLix Migration Error",
            MessageBoxButton.OK,
            MessageBoxImage.Error
        );
    }

    /// <summary>
    /// DoesNotReturn lets nullable analysis treat code after a call as unreachable.
    /// Environment.Exit below backs this up by ending the process with exit code 1 once the dialog
    /// closes.
    /// </summary>
    [DoesNotReturn]
    public void ShowErrorAndQuit(string text, string caption)
    {
        MessageBox.Show(
            text,
            caption,
            MessageBoxButton.OK,
            MessageBoxImage.Error
        );

        Environment.Exit(1);
    }
}
