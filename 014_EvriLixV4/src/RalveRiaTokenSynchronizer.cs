/*
 * Pushes each non-null access token from the current-token stream into the ralveria session
 * through the token setter.
 */
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using R3;


namespace EvriLix.V4;

/// <summary>
/// Synchronizes the current tokens to Core.
/// </summary>
internal sealed class RalveRiaTokenSynchronizer : IRalveRiaTokenSynchronizer
{
    private readonly ICurrentTokenObservable _currentToken;
    private readonly IRalveRiaTokenSetter _tokenSetter;
    private readonly IExceptionHandler<RalveRiaTokenSynchronizer> _exceptionHandler;

    public RalveRiaTokenSynchronizer(ICurrentTokenObservable currentToken, IRalveRiaTokenSetter tokenSetter, IExceptionHandler<RalveRiaTokenSynchronizer> exceptionHandler)
    {
        _currentToken = currentToken;
        _tokenSetter = tokenSetter;
        _exceptionHandler = exceptionHandler;
    }

    public void Start()
    {
        // The Where drops null tokens before the callback runs, which is what backs the
        // null-forgiving operator on token; the exception handler is passed to SubscribeHandled
        // along with the callback.
        _currentToken.CurrentAccessToken.Where(token => token != null).SubscribeHandled((token) =>
        {
            _tokenSetter.SetToken(token!);
        }, _exceptionHandler);
    }
}
