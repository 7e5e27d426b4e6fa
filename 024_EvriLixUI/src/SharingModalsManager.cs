/*
 * Opens sharing windows for a path through the window service, building each view model from a
 * factory only when the window is shown. ShowShare and ShowManageAccess both open the
 * access-management view, while ShowShareViaLink opens the link-copy view.
 */
using EvriLix.Shared.Contracts;

namespace EvriLix.UI;

public class SharingModalsManager(
    IWindowShowingService windowShowingService,
    Func<string, ManageAccessViewModel> manageAccessVmFactory,
    Func<string, CopyLinkViewModel> copyLinkVmFactory)
    : ISharingModalsManager
{
    public void ShowShare(string path)
    {
        windowShowingService.ShowWindow<ManageAccessView, ManageAccessViewModel>(() => manageAccessVmFactory(path));
    }

    public void ShowManageAccess(string path)
    {
        windowShowingService.ShowWindow<ManageAccessView, ManageAccessViewModel>(() => manageAccessVmFactory(path));
    }

    public void ShowShareViaLink(string path)
    {
        windowShowingService.ShowWindow<CopyLinkView, CopyLinkViewModel>(() => copyLinkVmFactory(path));
    }
}
