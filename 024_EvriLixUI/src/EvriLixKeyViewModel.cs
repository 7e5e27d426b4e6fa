/*
 * Drives the master-key unlock form. TryUnlock rejects an empty key, wraps the entered key in a
 * SecureValue scoped to the current user, and runs the unlock chain off the UI thread. Meanwhile a
 * timer cycles through progress messages on the dispatcher. A CryptographicException counts as a
 * wrong key, and the fifth consecutive one disables input for a fixed period. Any other exception
 * goes to the exception handler. After a failure, a progress message stays visible for at least a
 * minimum time before it is cleared.
 */
using System;
using System.Security;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EvriLix.Resources;
using EvriLix.Shared.Contracts;
using EvriLix.UI.Core;
using Melranex.SecureData;
using R3;

namespace EvriLix.UI;

public partial class EvriLixKeyViewModel : BaseViewModel
{
    private const int MAX_ATTEMPTS = 5;
    /// <summary>
    /// Messages appear at 1, 4, 7, 10 and 13 seconds, and the stream ends after the fifth.
    /// </summary>
    private static readonly TimeSpan FirstProgressMessageDelay = TimeSpan.FromSeconds(1);
    private static readonly TimeSpan ProgressMessageInterval = TimeSpan.FromSeconds(3);
    private static readonly TimeSpan MinimumProgressMessageTime = TimeSpan.FromSeconds(1);
    private static readonly string[] ProgressMessages =
    [
        Translations.UnlockProgressGettingReady,
        Translations.UnlockProgressWorkingOnIt,
        Translations.UnlockProgressWrappingUp,
        Translations.UnlockProgressAlmostThere,
        Translations.UnlockProgressFinishingUp
    ];

    /// <summary>
    /// With five attempts this is 5 * 2 = 10 minutes of lockout.
    /// </summary>
    private readonly TimeSpan _blockInputTimeSpan = TimeSpan.FromMinutes(MAX_ATTEMPTS * 2);
    /// <summary>
    /// Assigning a new subscription or null disposes the previous one, so at most one message timer
    /// runs.
    /// </summary>
    private readonly SerialDisposable _progressMessages = new();
    private readonly IUnlockChain _unlockChain;
    private readonly ITimeProvidersSource _timeProvidersSource;
    private readonly IExceptionHandler _exceptionHandler;

    /// <summary>
    /// Counts consecutive wrong keys. It is reset after a successful unlock and when the lockout
    /// ends.
    /// </summary>
    private int _failedAttempts;
    /// <summary>
    /// Holds the time the latest message appeared, or null if none is showing. It is used to
    /// enforce the minimum display time.
    /// </summary>
    private DateTimeOffset? _progressMessageShownAt;

    [ObservableProperty]
    private bool _isBusy;

    [ObservableProperty]
    private string _keyError = string.Empty;

    [ObservableProperty]
    private bool _isEnabled = true;

    public SecureString MasterKey { get; set; } = new();

    public EvriLixKeyViewModel(
        IUnlockChain unlockChain,
        ITimeProvidersSource timeProvidersSource,
        IExceptionHandler exceptionHandler)
    {
        _unlockChain = unlockChain;
        _timeProvidersSource = timeProvidersSource;
        _exceptionHandler = exceptionHandler;
    }

    [ObservableProperty]
    public partial string ProgressMessage { get; private set; } = string.Empty;

    [RelayCommand]
    private async Task TryUnlock(CancellationToken cancellationToken)
    {
        KeyError = string.Empty;
        IsBusy = true;

        try
        {
            // The early return still passes through finally, so IsBusy is reset.
            if (MasterKey.Length == 0)
            {
                KeyError = Translations.RequiredFieldError;
                return;
            }

            using SecureValue masterKey = SecureValue.Create(MasterKey, DataProtectionScope.CurrentUser);
            StartProgressMessages();
            // The token is passed to the chain and to Task.Run, which skips the work if
            // cancellation comes before it starts.
            await Task.Run(
                () => _unlockChain.Unlock(masterKey, cancellationToken),
                cancellationToken);

            // After a successful unlock, the entered key is disposed and replaced, and the failure
            // count is reset.
            MasterKey.Dispose();
            MasterKey = new SecureString();
            _failedAttempts = 0;
        }
        catch (CryptographicException)
        {
            // Waits first, so a message that has just appeared is not shown and removed at once.
            await ClearProgressMessageAfterMinimumTime();
            _failedAttempts++;
            KeyError = Translations.WrongMasterKeyError;
            // The equality check triggers the lockout exactly once, at the fifth failure. The
            // timer callback then re-enables input and resets the count.
            if (_failedAttempts == MAX_ATTEMPTS)
            {
                IsEnabled = false;
                KeyError = Translations.BlockedAccountLabel;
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
            await ClearProgressMessageAfterMinimumTime();
            KeyError = Translations.GenericErrorText;
            _exceptionHandler.HandleAsError(ex, "Unexpected error while unlocking key pair", true);
        }
        finally
        {
            // Also runs on success and on an empty key, where no minimum wait applies.
            ClearProgressMessage();
            IsBusy = false;
        }
    }

    private void StartProgressMessages()
    {
        // The Select index picks messages in order. ObserveOn raises the property changes on the
        // dispatcher.
        _progressMessages.Disposable = Observable
            .Timer(FirstProgressMessageDelay, ProgressMessageInterval, _timeProvidersSource.Default)
            .Take(ProgressMessages.Length)
            .Select((_, index) => ProgressMessages[index])
            .ObserveOn(_timeProvidersSource.Dispatcher)
            .Subscribe(message =>
            {
                ProgressMessage = message;
                _progressMessageShownAt = _timeProvidersSource.Default.GetUtcNow();
            });
    }

    private async Task ClearProgressMessageAfterMinimumTime()
    {
        // Stops the timer before waiting, so no new message appears during the delay.
        _progressMessages.Disposable = null;

        if (_progressMessageShownAt is DateTimeOffset progressMessageShownAt)
        {
            // A message shown 0.4 s ago leaves 0.6 s to wait. One shown 2 s ago gives a negative
            // value and no wait.
            TimeSpan remainingTime = MinimumProgressMessageTime
                - (_timeProvidersSource.Default.GetUtcNow() - progressMessageShownAt);
            if (remainingTime > TimeSpan.Zero)
            {
                await Task.Delay(remainingTime, _timeProvidersSource.Default);
            }
        }

        ClearProgressMessage();
    }

    private void ClearProgressMessage()
    {
        _progressMessages.Disposable = null;
        _progressMessageShownAt = null;
        ProgressMessage = string.Empty;
    }

    public void OnPasswordChanged()
    {
        // Typing clears any error, including the lockout label, while IsEnabled is left unchanged.
        KeyError = string.Empty;
    }
}
