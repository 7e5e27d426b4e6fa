/*
 * Shows the signed-in user's email and a label saying when the subscription ends on the account
 * tab, and keeps both current from MediatR notifications. A CurrentUserSetMessage sets the email
 * and the label, while a UserSubscriptionUpdatedMessage changes only the label; both build the
 * label through UpdateSubscriptionText. The Loaded command refreshes the subscription through the
 * user manager, then publishes a UserSubscriptionUpdatedMessage carrying the result instead of
 * setting the label itself. The remaining commands open external pages or ask the settings screen
 * to switch back to its main tab.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using EvriLix.Resources;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using EvriLix.UI.Core;

namespace EvriLix.UI;

public partial class AccountTabViewModel :
    BaseViewModel,
    INotificationHandler<CurrentUserSetMessage>,
    INotificationHandler<UserSubscriptionUpdatedMessage>
{
    private readonly IExceptionHandler<AccountTabViewModel> _exceptionHandler;
    private readonly IMediator _mediator;
    [ObservableProperty]
    private string _currentUserEmail = string.Empty;
    private readonly ICurrentUserManager _userManager;

    /// <summary>
    /// Holds the finished label text, not a date; it stays empty until one of the handlers runs.
    /// </summary>
    [ObservableProperty]
    private string _subscriptionTerminationDate = string.Empty;
    private readonly IProcessStartService _processStartService;

    public AccountTabViewModel(
        UserQuotaInfoViewModel userQuotaInfoViewModel,
        IMediator mediator,
        ICurrentUserManager userManager,
        IProcessStartService processStartService,
        IExceptionHandler<AccountTabViewModel> exceptionHandler)
    {
        _mediator = mediator;
        _userManager = userManager;
        _processStartService = processStartService;
        UserQuotaInfoViewModel = userQuotaInfoViewModel;
        _exceptionHandler = exceptionHandler;
    }

    public UserQuotaInfoViewModel UserQuotaInfoViewModel { get; }

    /// <summary>
    /// Starts the dashboard address through the process start service; no exception handling wraps
    /// this call.
    /// </summary>
    [RelayCommand]
    private void SubscriptionExternalLink()
    {
        _processStartService.StartProcess("https://my.account.example/dashboard/?&owner_id=app");
    }

    [RelayCommand]
    private void StorageExternalLink()
    {
        _processStartService.StartProcess("https://www.product.example/plans/?utm_source=win&utm_medium=app&utm_campaign=need_more_cloud_storage&utm_id=free&pricing_variant=personal");
    }

    /// <summary>
    /// Tab selection belongs to whoever handles SettingsTabChangedMessage (MainSettingsViewModel
    /// does), so this view model publishes rather than setting an index.
    /// </summary>
    [RelayCommand]
    private Task BackToMainSettings()
    {
        return _mediator.Publish(new SettingsTabChangedMessage { SelectedTabId = TabIndexes.MainSettings });
    }

    [RelayCommand]
    private async Task Loaded()
    {
        try
        {
            // The refresh must finish before User.Subscription is read on the next line, or the
            // published message would carry the subscription from before the refresh.
            await _userManager.RefreshUserSubscription(false, default);
            await _mediator.Publish(new UserSubscriptionUpdatedMessage { Subscription = _userManager.User.Subscription });
        }
        catch (Exception ex)
        {
            // A failure in either the refresh or the publish lands here, and the label keeps its
            // previous text.
            _exceptionHandler.HandleAsError(ex, "Failed to update user subscription.", true);
        }
    }

    /// <summary>
    /// A TerminatesAt value is formatted as an abbreviated month, unpadded day and four-digit year,
    /// using the current culture, and inserted into the translated label; a null TerminatesAt
    /// selects the no-active-subscription label instead.
    /// </summary>
    private void UpdateSubscriptionText(UserSubscription subscription)
    {
        if (subscription.TerminatesAt.HasValue)
        {
            var date = subscription.TerminatesAt.Value;
            SubscriptionTerminationDate = string.Format(Translations.SubscriptionLabel, date.ToString("MMM d, yyyy"));
        }
        else
        {
            SubscriptionTerminationDate = Translations.NoActiveSubscriptionLabel;
        }
    }

    public Task Handle(CurrentUserSetMessage notification, CancellationToken cancellationToken)
    {
        // The email is set before the subscription label, and both come from the same NewUser
        // object.
        CurrentUserEmail = notification.NewUser.Email;
        UpdateSubscriptionText(notification.NewUser.Subscription);
        return Task.CompletedTask;
    }

    public Task Handle(UserSubscriptionUpdatedMessage notification, CancellationToken cancellationToken)
    {
        UpdateSubscriptionText(notification.Subscription);
        return Task.CompletedTask;
    }
}
