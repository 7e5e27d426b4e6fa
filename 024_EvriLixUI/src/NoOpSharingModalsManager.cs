/*
 * Sharing modals manager whose three calls all return without opening anything.
 */
using EvriLix.Shared.Contracts;

namespace EvriLix.UI;

internal class NoOpSharingModalsManager : ISharingModalsManager
{
    public void ShowShare(string path)
    {
    }

    public void ShowManageAccess(string path)
    {
    }

    public void ShowShareViaLink(string path)
    {
    }
}
