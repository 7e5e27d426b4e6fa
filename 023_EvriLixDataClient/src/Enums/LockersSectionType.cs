/*
 * Tells apart the main lockers section and the shared section.
 */
namespace EvriLix.Data.Client.Enums
{
    public enum LockersSectionType
    {
        MainSection,
        SharedSection
    }
}
