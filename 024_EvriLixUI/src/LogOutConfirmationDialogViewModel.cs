/*
 * Backs the logout confirmation dialog. Initialize picks the header texts for a single-device or
 * all-devices logout. The logout command publishes a LogoutRequestedMessage and shows loading. The
 * loading state then ends when a chain-started or error message arrives, and an error also shows
 * generic error text.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using EvriLix.Resources;
using EvriLix.Shared.Data;
using EvriLix.UI.Core;

namespace EvriLix.UI;

public partial class LogOutConfirmationDialogViewModel(IMediator mediator) :
    BaseViewModel,
    INotificationHandler<LogoutChainStartedMessage>,
    INotificationHandler<LogoutErrorMessage>
{
    [ObservableProperty]
    public partial bool IsLoading { get; set; }

    [ObservableProperty]
    public partial string Error { get; set; } = string.Empty;

    [ObservableProperty]
    public partial bool LogoutFromAllDevices { get; set; }

    [ObservableProperty]
    public partial string Header { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string Subheader { get; set; } = string.Empty;

    [RelayCommand]
    private async Task LogoutClicked()
    {
        // Any earlier error is cleared, and loading stays on until one of the handlers below runs.
        Error = string.Empty;
        IsLoading = true;

        // The all-devices choice made in Initialize is carried in the published request.
        await mediator.Publish(new LogoutRequestedMessage(LogoutFromAllDevices));
    }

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

    public Task Handle(LogoutErrorMessage notification, CancellationToken cancellationToken)
    {
        IsLoading = false;
        // A generic text is shown; the message's own contents are not used.
        Error = Translations.GenericErrorText;

        return Task.CompletedTask;
    }
}
