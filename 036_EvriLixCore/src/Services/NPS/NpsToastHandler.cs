/*
 * Turns a click on the survey toast into an NpsFormRequested notification published through
 * MediatR, and toast routing finds this handler by the "open_nps_form" action.
 */
using System.Threading.Tasks;
using MediatR;
using EvriLix.Shared.Contracts.Core;
using EvriLix.Shared.Contracts.Users;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Messages;

namespace EvriLix.Core.Services.NPS;

internal class NpsToastHandler(
    IMediator mediator,
    ICurrentUserProvider currentUserProvider)
    : IWindowsToastHandler, EvriLix.Shared.Contracts.IWindowsToastHandler
{
    public bool CanHandle(string actionLabel)
    {
        return actionLabel is "open_nps_form";
    }

    public Task Handle()
    {
        // With no current user the click is dropped and a completed task is returned, so no form
        // is requested.
        return currentUserProvider.User == null ? Task.CompletedTask : mediator.Publish(new NpsFormRequested());
    }

    /// <summary>
    /// WindowsToastManager hands every handler the toast's arguments; the survey toast needs none.
    /// </summary>
    public Task Handle(System.Collections.Generic.IReadOnlyDictionary<string, string> args) => Handle();
}
