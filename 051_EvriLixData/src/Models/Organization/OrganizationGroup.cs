using System;

namespace EvriLix.Data.Models.Organization
{
    /// <summary>
    /// A group of the user's organization, and how many members it has now.
    /// </summary>
    public class OrganizationGroup
    {
        public Guid Uuid { get; set; }
        public string Name { get; set; }
        public int MembersCount { get; set; }
    }
}
