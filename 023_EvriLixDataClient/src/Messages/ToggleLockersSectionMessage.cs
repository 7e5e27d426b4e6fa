/*
 * Message naming a LockersSectionType and whether it is expanded, both set in the constructor and
 * settable later.
 */
namespace EvriLix.Data.Client.Messages
{
    using Enums;

    public class ToggleLockersSectionMessage
    {
        public LockersSectionType SectionType { get; set; }

        public bool IsExpanded { get; set; }

        public ToggleLockersSectionMessage(LockersSectionType sectionType, bool isExpanded)
        {
            this.SectionType = sectionType;
            this.IsExpanded = isExpanded;
        }
    }
}
