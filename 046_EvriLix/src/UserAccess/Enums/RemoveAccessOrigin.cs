/*
 * Records where a remove-access action started: the left sidebar or the share window.
 */
namespace EvriLix.UserAccess.Enums
{
    public enum RemoveAccessOrigin
    {
        LeftSidebar,
        ShareWindow
    }
}
