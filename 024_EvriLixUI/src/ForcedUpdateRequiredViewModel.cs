/*
 * Backs the update-required screen. Starting the update is delegated: the command publishes a
 * message through the mediator, and whatever handles that message does the work. Opening the
 * download page is done locally, and its failures are reported as warnings instead of propagating.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using EvriLix.UI.Core;

namespace EvriLix.UI;

public partial class ForcedUpdateRequiredViewModel
    : BaseViewModel
{
    private readonly IExceptionHandler<ForcedUpdateRequiredViewModel> _exceptionHandler;
    private readonly IProcessStartService _processStartService;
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

    [RelayCommand]
    private Task StartUpdate()
    {
        // Returns the publish task so the generated asynchronous command awaits every handler, and
        // a handler's exception surfaces through the command.
        return _mediator.Publish(new StartForcedUpdateMessage());
    }

    [RelayCommand]
    private void GoToWeb()
    {
        try
        {
            // Same download page and warning text as the shutdown screen.
            _processStartService.StartProcess(uri: "https://vault.example/download/windows/");
        }
        catch (Exception exception)
        {
            _exceptionHandler.HandleAsWarning(exception, "Failed opening download app url.");
        }
    }
}
