/*
 * Profile tab button with order number 30. It keeps the current user's email and initials, which
 * arrive through MediatR as CurrentUserSetMessage, and raises a notification flag when background
 * update messages arrive. A click publishes messages that open the main settings screen and select
 * its tab.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using MediatR;
using EvriLix.Shared.Data;

namespace EvriLix.UI;

public partial class ProfileTabViewModel : TabButtonViewModel, INotificationHandler<CurrentUserSetMessage>, INotificationHandler<BackgroundUpdateSystemRebootRequestedMessage>, INotificationHandler<BackgroundUpdateFinishedMessage>, INotificationHandler<BackgroundUpdateAppShutdownRequestedMessage>
{
    [ObservableProperty]
    private string _userInitials = string.Empty;

    [ObservableProperty]
    private string _userEmail = string.Empty;

    [ObservableProperty]
    private bool _isNotificationVisible;

    private readonly IMediator _mediator;
    private readonly MainSettingsViewModel _mainSettingsViewModel;

    public override int OrderNo => 30;

    public ProfileTabViewModel(IMediator mediator, MainSettingsViewModel mainSettingsViewModel)
    {
        _mediator              = mediator;
        _mainSettingsViewModel = mainSettingsViewModel;
    }

    /// <summary>
    /// Both publishes start together, and the returned task completes once both have finished.
    /// </summary>
    public override Task ClickedAction() =>
        Task.WhenAll(
            _mediator.Publish(new ActivateUnlockedScreenMessage(_mainSettingsViewModel)),
            _mediator.Publish(new SettingsTabChangedMessage { SelectedTabId = TabIndexes.MainSettings })
        );

    public Task Handle(CurrentUserSetMessage notification, CancellationToken cancellationToken)
    {
        UserEmail = notification.NewUser.Email;
        UserInitials = FormInitialsFromEmail(notification.NewUser.Email);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Builds initials from the part before '@'. With a dot it takes the first letters of the first
    /// two pieces, so 'first.last@…' gives 'FL' and any further pieces are ignored. Otherwise it
    /// takes the first two letters, so 'abc@…' gives 'AB', or the whole part if it is shorter.
    /// Expects an '@' in the address and non-empty pieces on each side of a dot.
    /// </summary>
    private static string FormInitialsFromEmail(string content)
    {
        var nameParts = content[..content.IndexOf('@')].Split('.');
        if (nameParts.Length > 1)
        {
            return string.Concat(nameParts[0].AsSpan(0, 1), nameParts[1].AsSpan(0, 1)).ToUpper();
        }

        if (nameParts[0].Length > 1)
        {
            return nameParts[0][..2].ToUpper();
        }

        return nameParts[0][..nameParts[0].Length].ToUpper();
    }

    public Task Handle(BackgroundUpdateSystemRebootRequestedMessage notification, CancellationToken cancellationToken)
    {
        // None of the three update handlers clears this flag; each one only sets it to true.
        IsNotificationVisible = true;
        return Task.CompletedTask;
    }

    public Task Handle(BackgroundUpdateFinishedMessage notification, CancellationToken cancellationToken)
    {
        IsNotificationVisible = true;
        return Task.CompletedTask;
    }

    public Task Handle(BackgroundUpdateAppShutdownRequestedMessage notification, CancellationToken cancellationToken)
    {
        IsNotificationVisible = true;
        return Task.CompletedTask;
    }
}
