/*
 * Drives a logout confirmation dialog. Initialize picks the header texts and stores the
 * all-devices flag. The logout command then publishes a request through MediatR. Two notification
 * handlers end the busy state when the logout chain starts or fails.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using EvriLix.Resources.LanguageTranslations;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Messages;
using EvriLix.Shared.Data.Messages.Authentication;
using EvriLix.UI.Core;

namespace EvriLix.UI.Dialogs.ViewModels;

public partial class LogOutConfirmationDialogViewModel : BaseViewModel,
    INotificationHandler<LogoutChainStartedMessage>,
    INotificationHandler<LogoutErrorMessage>
{
    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private string _error = string.Empty;

    [ObservableProperty]
    private bool _logoutFromAllDevices;

    [ObservableProperty]
    private string _header = string.Empty;

    [ObservableProperty]
    private string _subheader = string.Empty;

    private readonly IMediator _mediator;

    public LogOutConfirmationDialogViewModel(IMediator mediator)
    {
        _mediator = mediator;
    }

    /// <summary>
    /// Clears any earlier error and shows the busy state before publishing. The request carries the
    /// flag that Initialize last set.
    /// </summary>
    [RelayCommand]
    private async Task LogoutClicked()
    {
        Error = string.Empty;
        IsLoading = true;

        await _mediator.Publish(new LogoutRequestedMessage(LogoutFromAllDevices));
    }

    /// <summary>
    /// Resets the busy and error state so a dialog reopened after a failed attempt starts clean.
    /// Both texts come from the same flag it stores.
    /// </summary>
    public void Initialize(bool logoutFromAllDevices)
    {
        IsLoading = false;
        Error = string.Empty;

        Header = logoutFromAllDevices ? Translations.LogOutAllDevicesConfirmationHeader : Translations.LogOutConfirmationHeader;
        Subheader = logoutFromAllDevices ? Translations.LogOutAllDevicesConfirmationSubheader : Translations.LogOutConfirmationSubheader;
        LogoutFromAllDevices = logoutFromAllDevices;
    }

    public Task Handle(LogoutChainStartedMessage notification, CancellationToken cancellationToken)
    {
        IsLoading = false;
        Error = string.Empty;

        return Task.CompletedTask;
    }

    /// <summary>
    /// Ends the busy state and shows a generic error. The message's contents are never read.
    /// </summary>
    public Task Handle(LogoutErrorMessage notification, CancellationToken cancellationToken)
    {
        IsLoading = false;
        Error = Translations.GenericErrorText;

        return Task.CompletedTask;
    }
}
