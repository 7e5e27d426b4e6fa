/*
 * Resource keys naming the data templates for hierarchical menu items and menu separators.
 */
namespace EvriLix.Data.Client.Defaults
{
    public static class UIConstants
    {
        public const string MENU_ITEM_DATATEMPLATE_KEY = "HierarchicalMenuItemDataTemplate";
        public const string MENU_ITEM_SEPARATOR_DATATEMPLATE_KEY = "MenuItemsSeparatorTemplate";
    }
}
