/*
 * Contract for loading the current user, reporting success or unauthorized.
 */
using EvriLix.Authentication.Models.ReturnTypes;

namespace EvriLix.Authentication.Contracts.Handlers;

internal interface IUserLoader
{
    Task<SuccessOrUnauthorized> LoadUser();
}
