using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.Events
{
    /// <summary>
    /// The user was added to an organization.
    /// </summary>
    public class UserIncludedInOrganizationMessage : MediatorNotification
    {
    }
}
