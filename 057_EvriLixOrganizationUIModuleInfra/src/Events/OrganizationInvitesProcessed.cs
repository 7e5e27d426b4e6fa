namespace EvriLix.OrganizationUI.Events
{
    /// <summary>
    /// Published once the tray has processed the user's organization invites.
    /// </summary>
    public class OrganizationInvitesProcessed
    {
    }
}
