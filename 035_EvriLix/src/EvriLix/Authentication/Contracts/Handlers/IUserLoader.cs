using EvriLix.Shared.Data;

namespace EvriLix.Authentication.Contracts.Handlers;

internal interface IUserLoader
{
    /// <summary>
    /// Loads the current user along with their subscription.
    /// </summary>
    Task<SuccessOrUnauthorized> LoadUser();
}
