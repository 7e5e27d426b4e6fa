/*
 * Tab button with order number 10 that opens the sync root folder through the shell when clicked.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using EvriLix.Shared.Contracts.CloudFilter;

namespace EvriLix.UI.ActivityList.ViewModels.Tabs;

public class OpenFilesTabViewModel : TabButtonViewModel
{
    private readonly ISyncRootPathProvider _syncRootPathProvider;

    public OpenFilesTabViewModel(ISyncRootPathProvider syncRootPathProvider)
    {
        _syncRootPathProvider = syncRootPathProvider;
    }

    public override int OrderNo => 10;

    public override Task ClickedAction()
    {
        // The root path is asked for on every click, not cached in the constructor.
        Process.Start(new ProcessStartInfo(_syncRootPathProvider.GetRootPath())
        {
            UseShellExecute = true
        });
        return Task.CompletedTask;
    }
}
