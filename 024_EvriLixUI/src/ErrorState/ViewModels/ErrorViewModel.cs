/*
 * Carries an error's header, description and closeable flag for binding. Its Close command does
 * not dismiss anything itself: it publishes a CloseErrorMessage through MediatR, and whatever
 * handles that message removes the error.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using EvriLix.UI.Core;
using EvriLix.UI.Messages;

namespace EvriLix.UI.ErrorState.ViewModels;

public partial class ErrorViewModel : BaseViewModel
{
    private readonly IMediator _mediator;

    public ErrorViewModel(IMediator mediator, string errorHeader, string errorDescription, bool isCloseable)
    {
        _mediator = mediator;

        ErrorHeader = errorHeader;
        ErrorDescription = errorDescription;
        IsCloseable = isCloseable;
    }

    /// <summary>
    /// In the single-text form, the text becomes the header and the description is left empty.
    /// </summary>
    public ErrorViewModel(IMediator mediator, string errorText, bool isCloseable)
        : this(mediator, errorText, string.Empty, isCloseable)
    {
    }

    [ObservableProperty]
    private string _errorHeader = string.Empty;

    [ObservableProperty]
    private string _errorDescription = string.Empty;
    
    [ObservableProperty]
    private bool _isCloseable;

    [RelayCommand]
    private async Task Close()
    {
        await _mediator.Publish(new CloseErrorMessage());
    }
}
