using MediatR;

namespace EvriLix.Data.Tray.Events
{
    /// <summary>
    /// The user was added to an organization: a request, which the organization's invitation service sends.
    /// </summary>
    public class UserIncludedInOrganizationMessage : IRequest
    {
    }
}
