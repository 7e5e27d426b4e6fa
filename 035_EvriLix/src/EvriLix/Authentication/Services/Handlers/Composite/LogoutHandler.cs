/*
 * Handles a logout request by telling the server to end the session, for this device or for all
 * devices, and then running the local logout chain. A 401 reply from the server counts as already
 * logged out, so local logout still runs. Any other failure is logged as a warning and reported
 * with a LogoutErrorMessage, and local state stays as it was. Only the all-devices path asks for
 * an app restart.
 */
using System.Net;
using MediatR;
using EvriLix.Authentication.Contracts.Users;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.Authentication;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Messages;
using EvriLix.Shared.Data.Messages.Authentication;

namespace EvriLix.Authentication.Services.Handlers.Composite;

internal class LogoutHandler : INotificationHandler<LogoutRequestedMessage>
{
    private readonly IExceptionHandler<LogoutHandler> _exceptionHandler;
    private readonly IUserApiService _userApiService;
    private readonly ILogoutChain _logoutChain;
    private readonly IAppRestarter _appRestarter;
    private readonly IMediator _mediator;

    public LogoutHandler(
        IExceptionHandler<LogoutHandler> exceptionHandler,
        IMediator mediator,
        IAppRestarter appRestarter,
        IUserApiService userApiService,
        ILogoutChain logoutChain
        )
    {
        _userApiService = userApiService;
        _logoutChain = logoutChain;
        _exceptionHandler = exceptionHandler;
        _appRestarter = appRestarter;
        _mediator = mediator;
    }

    public async Task Handle(LogoutRequestedMessage notification, CancellationToken cancellationToken)
    {
        // The all-devices path handles its own errors and restart, so nothing below runs for it.
        if (notification.LogOutFromAllDevices)
        {
            await LogoutFromAllDevices(cancellationToken);

            return;
        }

        try
        {
            // Server logout comes first; if it throws, the local logout chain in this try block is
            // skipped.
            await _userApiService.LogoutUser(cancellationToken);
            await _logoutChain.Logout();
        }
        catch (HttpRequestException ex) when (ex.StatusCode == HttpStatusCode.Unauthorized)
        {
            _exceptionHandler.HandleAsInfo(ex, "Got unauthorized exception, when logging out. Changing state to logged out.");
            // An exception thrown by Logout here is not caught by the handler below and reaches
            // the caller.
            await _logoutChain.Logout();
        }
        catch (Exception ex)
        {
            _exceptionHandler.HandleAsWarning(ex, "Failed logging out user.");
            await _mediator.Publish(new LogoutErrorMessage { PublishStrategy = PublishStrategy.ParallelNoWait}, cancellationToken);
        }
    }

    private async Task LogoutFromAllDevices(CancellationToken cancellationToken)
    {
        try
        {
            await _userApiService.LogoutFromAllDevices(cancellationToken);
            await _logoutChain.Logout();

            // The restart request follows local logout on success and on 401, but not after other
            // failures.
            _appRestarter.RequestRestart();
        }
        catch (HttpRequestException ex) when (ex.StatusCode == HttpStatusCode.Unauthorized)
        {
            _exceptionHandler.HandleAsInfo(ex, "Got unauthorized exception, when logging out from all devices. Changing state to logged out.");
            await _logoutChain.Logout();

            _appRestarter.RequestRestart();
        }
        catch (Exception ex)
        {
            _exceptionHandler.HandleAsWarning(ex, "Failed logging out user from all devices.");
            await _mediator.Publish(new LogoutErrorMessage { PublishStrategy = PublishStrategy.ParallelNoWait }, cancellationToken);
        }
    }
}
