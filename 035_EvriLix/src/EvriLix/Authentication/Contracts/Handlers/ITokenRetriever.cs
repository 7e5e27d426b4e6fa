/*
 * Contract for restoring stored tokens, yielding success or not-found.
 */
using OneOf;
using OneOf.Types;

namespace EvriLix.Authentication.Contracts.Handlers;

internal interface ITokenRetriever
{
    OneOf<Success, NotFound> RetrieveTokens();
}
