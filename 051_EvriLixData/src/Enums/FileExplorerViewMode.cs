/*
 * Explorer icon sizes or a list layout. MediumIcons is value 0, matching the VIEW_MODE default.
 */
namespace EvriLix.Data.Enums
{
    public enum FileExplorerViewMode
    {
        MediumIcons,
        SmallIcons,
        LargeIcons,
        List
    }
}
