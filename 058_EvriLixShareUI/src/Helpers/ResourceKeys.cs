/*
 * Resource key names for disabled share tab tooltips, including the tab default.
 */
namespace EvriLix.ShareUI.Helpers
{
    public static class ResourceKeys
    {
        public const string DEFAULT_DISABLED_SHARE_TAB_TOOLTIP_KEY = "DefaultTooltip";
        public const string SHARE_OUTSIDE_ORGANIZATION_DISABLED_TOOLTIP = "ShareViaLinkOrganisationDisabled";
    }
}
