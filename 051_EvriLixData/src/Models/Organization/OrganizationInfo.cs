using System;
using EvriLix.Data.Enums;

namespace EvriLix.Data.Models.Organization
{
    /// <summary>
    /// An organization the user belongs to or is invited to: its name, its id and the user's role
    /// in it.
    /// </summary>
    public class OrganizationInfo
    {
        public string Title { get; set; }
        public Guid Uuid { get; set; }
        public AclEnum Role { get; set; }

        public OrganizationInfo() { }

        public OrganizationInfo(string title, Guid uuid)
        {
            Title = title;
            Uuid = uuid;
        }
    }
}
