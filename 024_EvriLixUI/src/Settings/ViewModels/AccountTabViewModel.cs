/*
 * Backs the account tab of the settings screen by showing the current user's email and a
 * subscription status line, and keeps both current through MediatR notifications. Both
 * notification handlers go through UpdateSubscriptionText, so the label is built the same way
 * whether a new user is set or only the subscription changes. The Loaded command refreshes the
 * subscription and then republishes it, which reaches this instance's own handler as well as any
 * other subscriber. The remaining commands open external pages in the default browser or publish a
 * tab change.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using EvriLix.Resources.LanguageTranslations;
using EvriLix.Shared.Contracts.Authentication;
using EvriLix.Shared.Contracts.Device;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.Localization;
using EvriLix.Shared.Data.Messages;
using EvriLix.Shared.Data.Messages.Authentication;
using EvriLix.Shared.Data;
using EvriLix.UI.Core;
using CommunityToolkit.Mvvm.ComponentModel;

namespace EvriLix.UI.Settings.ViewModels;

public partial class AccountTabViewModel
    : BaseViewModel,
        INotificationHandler<CurrentUserSetMessage>,
        INotificationHandler<UserSubscriptionUpdatedMessage>
{
    /// <summary>
    /// Failures in Loaded are reported through this handler instead of escaping the command.
    /// </summary>
    private readonly IExceptionHandler<AccountTabViewModel> _exceptionHandler;
    private readonly IMediator _mediator;
    private readonly ICurrentUserManager _userManager;

    public AccountTabViewModel(
        UserQuotaInfoViewModel userQuotaInfoViewModel,
        IMediator mediator,
        ICurrentUserManager userManager,
        IExceptionHandler<AccountTabViewModel> exceptionHandler)
    {
        this._mediator = mediator;
        this._userManager = userManager;
        this.UserQuotaInfoViewModel = userQuotaInfoViewModel;
        this._exceptionHandler = exceptionHandler;
    }

    public UserQuotaInfoViewModel UserQuotaInfoViewModel { get; }

    /// <summary>
    /// The generated CurrentUserEmail property is set only by the CurrentUserSetMessage handler.
    /// </summary>
    [ObservableProperty]
    private string _currentUserEmail = string.Empty;

    [ObservableProperty]
    private string _subscriptionTerminationDate = string.Empty;

    [RelayCommand]
    private static void SubscriptionExternalLink()
    {
        var url = "https://account.example/dashboard/?&owner_id=app";
        // UseShellExecute = true makes the shell open the URL with its default handler; without it
        // Process.Start would try to run the URL as an executable.
        Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
    }

    [RelayCommand]
    private static void StorageExternalLink()
    {
        var url = "https://storage.example/plans/?utm_source=win&utm_medium=app&utm_campaign=need_more_cloud_storage&utm_id=free&pricing_variant=personal";
        Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
    }

    [RelayCommand]
    private Task BackToMainSettings()
    {
        // Asks listeners to select tab id 0.
        return this._mediator.Publish(new SettingsTabChangedMessage { SelectedTabId = 0 });
    }

    [RelayCommand]
    private async Task Loaded()
    {
        try
        {
            await this._userManager.RefreshUserSubscription(force: false);
            // User.Subscription is read after the refresh completes, so the published message
            // carries the refreshed value and updates this tab's label through its own handler.
            await this._mediator.Publish(new UserSubscriptionUpdatedMessage { Subscription = this._userManager.User.Subscription });
        }
        catch (Exception e)
        {
            // Any exception from the refresh or the publish is logged as an error and swallowed,
            // so the labels keep their previous text.
            this._exceptionHandler.HandleAsError(e, "Failed to update user subscription.");
        }
    }

    private void UpdateSubscriptionText(Shared.Data.Models.Users.UserSubscription subscription)
    {
        // For example, a TerminatesAt of 5 March 2025 is formatted as "Mar 5, 2025" with
        // current-culture month names and inserted into SubscriptionLabel; a null date shows
        // NoActiveSubscriptionLabel instead.
        if (subscription.TerminatesAt is { } terminationDate)
        {
            this.SubscriptionTerminationDate = string.Format(Translations.SubscriptionLabel, terminationDate.ToString("MMM d, yyyy"));
        }
        else
        {
            this.SubscriptionTerminationDate = Translations.NoActiveSubscriptionLabel;
        }
    }

    public Task Handle(CurrentUserSetMessage notification, CancellationToken cancellationToken)
    {
        this.CurrentUserEmail = notification.NewUser.Email;
        this.UpdateSubscriptionText(notification.NewUser.Subscription);

        return Task.CompletedTask;
    }

    public Task Handle(UserSubscriptionUpdatedMessage notification, CancellationToken cancellationToken)
    {
        this.UpdateSubscriptionText(notification.Subscription);
        return Task.CompletedTask;
    }
}
