/*
 * Publishes the current access token as an R3 observable of strings.
 */
using R3;

namespace EvriLix.Shared.Contracts.Authentication;

public interface ICurrentTokenObservable
{
    public Observable<string> CurrentAccessToken { get; }
}
