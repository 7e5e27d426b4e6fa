/*
 * Message that carries a new organization title as a string.
 */
namespace EvriLix.Organization.Messages
{
    public class OrganizationTitleUpdateMessage
    {
        public string Title { get; }
        
        public OrganizationTitleUpdateMessage(string title)
        {
            Title = title;
        }
    }
}
