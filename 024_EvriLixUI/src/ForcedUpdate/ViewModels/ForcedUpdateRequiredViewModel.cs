/*
 * Backs the forced-update-required screen. StartUpdate publishes a StartForcedUpdateMessage
 * through MediatR to whatever handlers are registered. GoToWeb opens the download page and reports
 * a failure as a warning instead of throwing.
 */
using System.Diagnostics.CodeAnalysis;

using CommunityToolkit.Mvvm.Input;

using MediatR;

using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Data;
using EvriLix.UI.Core;

namespace EvriLix.UI.ForcedUpdate.ViewModels;

public partial class ForcedUpdateRequiredViewModel : BaseViewModel
{
    private readonly IProcessStartService _processStartService;
    private readonly IExceptionHandler<ForcedUpdateRequiredViewModel> _exceptionHandler;
    private readonly IMediator _mediator;

    public ForcedUpdateRequiredViewModel(
        IExceptionHandler<ForcedUpdateRequiredViewModel> exceptionHandler, 
        IProcessStartService processStartService, 
        IMediator mediator)
    {   
        _processStartService = processStartService;
        _exceptionHandler = exceptionHandler;
        _mediator = mediator;
    }

    /// <summary>
    /// Returning the publish Task makes the toolkit generate an async command, which by default
    /// stays disabled until publishing completes, so repeated clicks do not overlap.
    /// </summary>
    [RelayCommand]
    private Task StartUpdate() => _mediator.Publish(new StartForcedUpdateMessage());

    [RelayCommand]
    private void GoToWeb()
    {
        try
        {
            _processStartService.StartProcess("https://vendor.example/download/windows/");
        }
        catch (Exception exception)
        {
            _exceptionHandler.HandleAsWarning(exception, "Failed opening download app url.");
        }
    }
}
