/*
 * A tab button with order number 20 whose click opens a fixed web address through the process
 * start service.
 */
using System.Threading.Tasks;
using EvriLix.Shared.Contracts;

namespace EvriLix.UI;

public class ViewInBrowserTabViewModel : TabButtonViewModel
{
    private const string ViewInBrowserUrl = "https://cloud.files.example/";

    private readonly IProcessStartService _processStartService;

    public override int OrderNo => 20;

    public ViewInBrowserTabViewModel(IProcessStartService processStartService)
    {
        _processStartService = processStartService;
    }

    public override Task ClickedAction()
    {
        _processStartService.StartProcess(ViewInBrowserUrl);
        // Nothing is awaited, so a completed task is returned.
        return Task.CompletedTask;
    }
}
