using EvriLix.Shared.Contracts;

namespace EvriLix.UI;

public class SharingModalsManager(
    IWindowShowingService windowShowingService,
    Func<string, ManageAccessViewModel> manageAccessVmFactory,
    Func<string, CopyLinkViewModel> copyLinkVmFactory)
    : ISharingModalsManager
{
    /// <summary>
    /// Share opens the same manage-access dialog as ShowManageAccess.
    /// </summary>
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
        // Trailing separators are trimmed so a folder path like "C:\\A\\B\\" yields "B" instead of
        // an empty name.
        string trimmedPath = path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        string name = string.IsNullOrWhiteSpace(trimmedPath) ? string.Empty : Path.GetFileName(trimmedPath);
        windowShowingService.ShowWindow<CopyLinkView, CopyLinkViewModel>(() => copyLinkVmFactory(name));
    }
}
