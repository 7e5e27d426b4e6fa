/*
 * Tab button with order number 20 that opens a fixed web address in the default browser through
 * the shell, completing synchronously.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using EvriLix.Shared.Core.Extensions;
using EvriLix.Shared.Core.Settings.Models;

namespace EvriLix.UI.ActivityList.ViewModels.Tabs;

public class ViewInBrowserTabViewModel : TabButtonViewModel
{
    public override int OrderNo => 20;

    public override Task ClickedAction()
    {
        Process.Start(new ProcessStartInfo("https://cloud.vault.example/")
        {
            UseShellExecute = true
        });
        return Task.CompletedTask;
    }
}
