/*
 * Resource key names for the manage access action icons, matching ManageAccessActionType members
 * by name.
 */
namespace EvriLix.UI.Sharing.ViewModels;

internal static class ManageAccessIcons
{
    public const string AddPeople = "UserAddNewIconSource";
    public const string CopyLink = "LinkIconSource";
    public const string RequestFiles = "RequestFileIconSource";
}
