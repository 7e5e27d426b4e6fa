/*
 * Publishes the current access token as an observable stream of strings.
 */
using R3;

namespace EvriLix.Shared.Contracts;

public interface ICurrentTokenObservable
{
    Observable<string> CurrentAccessToken { get; }
}
