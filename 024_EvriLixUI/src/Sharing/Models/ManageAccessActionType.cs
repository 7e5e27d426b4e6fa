/*
 * Kinds of action offered when managing access to shared items.
 */
namespace EvriLix.UI.Sharing.Models;

public enum ManageAccessActionType
{
    AddPeople,
    CopyLink,
    RequestFiles
}
