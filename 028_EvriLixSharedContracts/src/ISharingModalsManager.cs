/*
 * Opens one of three sharing dialogs, each keyed by a path string.
 */
namespace EvriLix.Shared.Contracts;

public interface ISharingModalsManager
{
    void ShowShare(string path);

    void ShowManageAccess(string path);

    void ShowShareViaLink(string path);
}
