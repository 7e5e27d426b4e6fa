/*
 * Enumerates the three manage access actions.
 */
namespace EvriLix.UI;

public enum ManageAccessActionType
{
    AddPeople,
    CopyLink,
    RequestFiles
}
