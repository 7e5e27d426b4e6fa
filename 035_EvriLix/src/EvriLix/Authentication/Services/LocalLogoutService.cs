/*
 * Signals local logout by publishing a user-unauthenticated message, and lets only one publish run
 * at a time.
 */
using MediatR;
using EvriLix.Shared.Contracts.Authentication;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Messages.Authentication;

namespace EvriLix.Authentication.Services;

internal class LocalLogoutService: ILocalLogoutService
{
    private readonly SemaphoreSlim _semaphore = new (1, 1);
    private readonly IMediator _mediator;

    public LocalLogoutService(IMediator mediator)
    {
        _mediator = mediator;
    }

    public async Task LogoutLocally()
    {
        // A zero timeout makes concurrent callers return at once instead of queuing, so
        // overlapping logouts publish just once.
        if (!await _semaphore.WaitAsync(TimeSpan.Zero))
            return;

        try
        {
            await _mediator.Publish(new UserUnauthenticatedMessage());
        }
        finally
        {
            _semaphore.Release();
        }
    }
}
