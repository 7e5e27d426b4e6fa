/*
 * A tab button with order number 10 whose click opens the sync root folder by handing its path, as
 * a string, to the process start service.
 */
using System.Threading.Tasks;
using EvriLix.Shared.Contracts;

namespace EvriLix.UI;

public class OpenFilesTabViewModel : TabButtonViewModel
{
    public override int OrderNo => 10;

    private readonly ISyncRootPathProvider _syncRootPathProvider;
    private readonly IProcessStartService _processStartService;

    public OpenFilesTabViewModel(ISyncRootPathProvider syncRootPathProvider, IProcessStartService processStartService)
    {
        _syncRootPathProvider = syncRootPathProvider;
        _processStartService = processStartService;
    }

    public override Task ClickedAction()
    {
        var lockerPath = _syncRootPathProvider.GetRootPath().ToString();
        _processStartService.StartProcess(lockerPath);
        // Nothing here is awaited, so an already completed task satisfies the async click
        // contract.
        return Task.CompletedTask;
    }
}
