/*
 * View model holding an error's header, its description and whether it can be closed. Its command
 * publishes a close request through the mediator.
 */
namespace EvriLix.UI;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using EvriLix.UI.Core;

public partial class ErrorViewModel : BaseViewModel {
    private readonly IMediator _mediator;

    [ObservableProperty]
    private string _errorHeader = string.Empty;

    [ObservableProperty]
    private string _errorDescription = string.Empty;

    [ObservableProperty]
    private bool _isCloseable;

    public ErrorViewModel(IMediator mediator, string errorHeader, string errorDescription, bool isCloseable) {
        this._mediator = mediator;

        this.ErrorHeader = errorHeader;
        this.ErrorDescription = errorDescription;
        this.IsCloseable = isCloseable;
    }

    /// <summary>
    /// In this single-text form the text becomes the header, and the description is left empty.
    /// </summary>
    public ErrorViewModel(IMediator mediator, string errorText, bool isCloseable) : this(mediator, errorText, string.Empty, isCloseable) { }

    /// <summary>
    /// Generates an async CloseCommand that only publishes CloseErrorMessage and does not hide
    /// anything itself.
    /// </summary>
    [RelayCommand]
    private async Task Close() {
        await this._mediator.Publish(new CloseErrorMessage());
    }
}
