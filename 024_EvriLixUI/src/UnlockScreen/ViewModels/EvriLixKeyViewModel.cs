/*
 * Handles master-key entry. TryUnlock rejects an empty key, wraps the entered SecureString in a
 * SecureValue and runs the unlock chain on a background thread. A CryptographicException counts as
 * a wrong key, and the fifth consecutive failure disables input and shows a blocked message. A
 * ten-minute timer then re-enables input and clears the count. Any other exception shows a generic
 * error and is passed to the exception handler. KeyError, IsEnabled and IsBusy are the observable
 * state the view binds to.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EvriLix.Shared.Contracts.Authentication;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.UI.Core;
using EvriLix.Resources.LanguageTranslations;
using Melranex.SecureData;
using R3;

namespace EvriLix.UI.UnlockScreen.ViewModels;

public partial class EvriLixKeyViewModel : BaseViewModel
{
    private const int MAX_ATTEMPTS = 5;
    /// <summary>
    /// Counts consecutive wrong keys. It is reset by a successful unlock or when the block timer
    /// fires.
    /// </summary>
    private int _failedAttempts;
    private readonly IUnlockChain _unlockChain;
    private readonly IExceptionHandler _exceptionHandler;
    private readonly TimeSpan _blockInputTimeSpan = TimeSpan.FromMinutes(10);

    [ObservableProperty]
    public partial string KeyError { get; set; } = string.Empty;

    [ObservableProperty]
    public partial bool IsEnabled { get; set; } = true;

    [ObservableProperty]
    public partial bool IsBusy { get; set; }

    public SecureString MasterKey { get; set; } = new();

    public EvriLixKeyViewModel(IUnlockChain unlockChain, IExceptionHandler exceptionHandler)
    {
        _unlockChain = unlockChain;
        _exceptionHandler = exceptionHandler;
    }

    [RelayCommand]
    private async Task TryUnlock(CancellationToken cancellationToken)
    {
        KeyError = string.Empty;
        IsBusy = true;

        try
        {
            if (MasterKey.Length == 0)
            {
                KeyError = Translations.RequiredFieldError;
                return;
            }

            // The SecureValue is disposed when the try block exits, whether the unlock succeeds or
            // throws.
            using var masterKeyPassword = SecureValue.Create(MasterKey);

            await Task.Run(() => _unlockChain.Unlock(masterKeyPassword, cancellationToken), cancellationToken);

            // The entered key is disposed and replaced with an empty SecureString only after the
            // unlock succeeds, so a failed attempt keeps it.
            MasterKey.Dispose();
            MasterKey = new SecureString();

            _failedAttempts = 0;
        }
        catch (System.Security.Cryptography.CryptographicException)
        {
            _failedAttempts++;
            KeyError = Translations.WrongMasterKeyError;

            if (_failedAttempts == MAX_ATTEMPTS)
            {
                IsEnabled = false;
                KeyError = Translations.BlockedAccountLabel;

                // The timer fires once after _blockInputTimeSpan, and its callback is the only
                // code that re-enables input after a block.
                Observable.Timer(_blockInputTimeSpan)
                    .Subscribe(_ =>
                    {
                        IsEnabled = true;
                        KeyError = string.Empty;
                        _failedAttempts = 0;
                    });
            }
        }
        catch (Exception ex)
        {
            KeyError = Translations.GenericErrorText;
            _exceptionHandler.HandleAsError(ex, "Unexpected error while unlocking key pair");
        }
        finally
        {
            IsBusy = false;
        }
    }

    public void OnPasswordChanged() => KeyError = string.Empty;
}
