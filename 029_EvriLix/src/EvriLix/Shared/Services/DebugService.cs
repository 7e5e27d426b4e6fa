using System.Windows;
using EvriLix.Shared.Contracts.Core;
using EvriLix.Shared.Contracts.FileTreeManager;
using EvriLix.Shared.Contracts.V4;

namespace EvriLix.Shared.Services;

// The app's EvriLix.MessageBox and EvriLix.Application namespaces would hide WPF's names here.
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;

/// <summary>
/// Debug hooks run on unlock; both are opt-in and do nothing while their flags stay false.
/// </summary>
internal class DebugService : IDebugService
{
    private readonly IFileTreeExporter _exporter;
    private readonly IRalveRiaJournalNodeOperations _nodeOperations;

    public DebugService(IRalveRiaJournalNodeOperations nodeOperations, IFileTreeExporter exporter)
    {
        _nodeOperations = nodeOperations;
        _exporter = exporter;
    }

    public bool ResetMarksOnUnlock { get; set; } = false;
    public bool ExportRemoteOnUnlock { get; set; } = false;

    public async Task OnUnlock()
    {
        // In case the unlocked device has changes in the local, but never pushes them to remote, it will not be possible
        // to sync it with new devices. To fix it and force push local state, the local state marks should be reset.
        // This will trigger the SDK to push all of them to remote, enqueueing normalization requests.
        try
        {
            // Reset runs before export, so an exported tree reflects the re-pushed marks.
            if (ResetMarksOnUnlock)
            {
                await _nodeOperations.ResetLocalMarks();
            }
        }
        catch (Exception ex)
        {
            // Separate try blocks: a failed reset still lets the export run.
            MessageBox.Show(ex.ToString(), "Failed to reset local marks");
        }

        // Local device may have been updated after normalization, so we're forcing a refresh of the local state
        // and exporting it to remote.
        try
        {
            if (ExportRemoteOnUnlock)
            {
                await _nodeOperations.ForceRefreshLocalState();
                var result = await _exporter.Export();
                // Clipboard access must happen on the WPF UI thread, and the await may resume
                // elsewhere.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Clipboard.SetText(result);
                });
            }
        }
        catch (Exception ex)
        {
            // Full exception text is shown, since this path exists for diagnosis.
            MessageBox.Show(ex.ToString(), "Failed to export remote");
        }
    }
}
