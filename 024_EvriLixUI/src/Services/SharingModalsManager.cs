/*
 * Opens sharing windows for a path through the window-showing service. Each view model comes from
 * an injected factory that takes the path, and a no-op variant ignores every request.
 */
using EvriLix.Shared.Contracts.Sharing;
using EvriLix.Shared.Contracts.UI;
using EvriLix.UI.Sharing.ViewModels;
using EvriLix.UI.Sharing.Views;

namespace EvriLix.UI.Services;

/// <summary>
/// Opens the sharing dialogs for a file or folder.
/// </summary>
public class SharingModalsManager : ISharingModalsManager
{
    private readonly IWindowShowingService _windowShowingService;
    /// <summary>
    /// Both factories are called only inside the lambdas passed to ShowWindow, so a view model is
    /// built when the window service invokes that lambda.
    /// </summary>
    private readonly Func<string, ManageAccessViewModel> _manageAccessVmFactory;
    private readonly Func<string, CopyLinkViewModel> _copyLinkVmFactory;

    public SharingModalsManager(
        IWindowShowingService windowShowingService,
        Func<string, ManageAccessViewModel> manageAccessVmFactory,
        Func<string, CopyLinkViewModel> copyLinkVmFactory)
    {
        _windowShowingService = windowShowingService;
        _manageAccessVmFactory = manageAccessVmFactory;
        _copyLinkVmFactory = copyLinkVmFactory;
    }

    /// <summary>
    /// ShowShare and ShowManageAccess open the same ManageAccessView through the same factory, so
    /// both calls produce the same kind of window for the path.
    /// </summary>
    public void ShowShare(string path)
    {
        _windowShowingService.ShowWindow<ManageAccessView, ManageAccessViewModel>(
            () => _manageAccessVmFactory(path));
    }

    public void ShowManageAccess(string path)
    {
        _windowShowingService.ShowWindow<ManageAccessView, ManageAccessViewModel>(
            () => _manageAccessVmFactory(path));
    }

    public void ShowShareViaLink(string path)
    {
        // The full path reaches the CopyLink factory so it can identify the item.
        _windowShowingService.ShowWindow<CopyLinkView, CopyLinkViewModel>(
            () => _copyLinkVmFactory(path));
    }
}

/// <summary>
/// No-op implementation; the sharing actions do nothing.
/// </summary>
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
