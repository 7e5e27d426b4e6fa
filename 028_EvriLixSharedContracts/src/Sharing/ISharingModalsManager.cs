/*
 * Opens share, manage-access or share-via-link views for a given path.
 */
namespace EvriLix.Shared.Contracts.Sharing;

public interface ISharingModalsManager
{
    public void ShowShare(string path);
    public void ShowManageAccess(string path);
    public void ShowShareViaLink(string path);
}
