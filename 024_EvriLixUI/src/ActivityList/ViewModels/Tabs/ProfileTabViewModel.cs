/*
 * Profile tab button that also handles MediatR notifications. A user change sets the email and the
 * initials shown on the button, and each of three background-update messages sets the notification
 * flag. Clicking publishes two messages together: one to show the main settings screen and one to
 * select settings tab 0.
 */
using System.Diagnostics.CodeAnalysis;
using MediatR;
using EvriLix.Shared.Data.Messages;
using EvriLix.Shared.Data.Messages.Authentication;
using EvriLix.Shared.Data;
using EvriLix.UI.Messages;
using EvriLix.UI.Settings.ViewModels;

namespace EvriLix.UI.ActivityList.ViewModels.Tabs;

public partial class ProfileTabViewModel : TabButtonViewModel,
    INotificationHandler<CurrentUserSetMessage>,
    INotificationHandler<BackgroundUpdateSystemRebootRequestedMessage>,
    INotificationHandler<BackgroundUpdateFinishedMessage>,
    INotificationHandler<BackgroundUpdateAppShutdownRequestedMessage>
{
    private readonly IMediator _mediator;
    private readonly MainSettingsViewModel _mainSettingsViewModel;

    public ProfileTabViewModel(IMediator mediator, MainSettingsViewModel mainSettingsViewModel)
    {
        _mediator = mediator;
        _mainSettingsViewModel = mainSettingsViewModel;
    }

    [ObservableProperty]
    private bool _isNotificationVisible = false;
    [ObservableProperty]
    private string _userInitials = string.Empty;
    [ObservableProperty]
    private string _userEmail = string.Empty;

    public override int OrderNo => 30;

    public override Task ClickedAction()
    {
        // The two publishes run without ordering between them; the returned task completes once
        // both have finished.
        return Task.WhenAll(
            _mediator.Publish(new ActivateUnlockedScreenMessage(_mainSettingsViewModel)),
            _mediator.Publish(new SettingsTabChangedMessage { SelectedTabId = 0 }));
    }

    public Task Handle(CurrentUserSetMessage notification, CancellationToken cancellationToken)
    {
        UserEmail = notification.NewUser.Email;
        UserInitials = FormInitialsFromEmail(notification.NewUser.Email);
        return Task.CompletedTask;
    }

    public Task Handle(BackgroundUpdateSystemRebootRequestedMessage notification, CancellationToken cancellationToken)
    {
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

    /// <summary>
    /// The email must contain '@', otherwise IndexOf returns -1 and the range throws. The local
    /// part is split on dots: "anna.berg@x" gives "AB", "john@x" gives "JO", and "j@x" falls to the
    /// default case and gives "J".
    /// </summary>
    private static string FormInitialsFromEmail(string content)
    {
        var emailNames = content[..content.IndexOf('@')].Split('.');

        switch (emailNames.Length)
        {
            case > 1:
                return string.Concat(emailNames[0].AsSpan(0, 1), emailNames[1].AsSpan(0, 1)).ToUpper();
            // A single segment longer than one character yields its first two letters.
            case 1 when emailNames[0].Length > 1:
                return emailNames[0][..2].ToUpper();
            default:
                // Reached for a one-character single segment; the whole segment is returned
                // upper-cased.
                return emailNames[0][..emailNames[0].Length].ToUpper();
        }
    }
}
