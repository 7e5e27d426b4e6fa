using EvriLix.Resources;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.Core;

/// <summary>
/// Composes the "Some files won't be synced" toast.
/// </summary>
internal sealed class FileSyncBlockedNotificationComposer : INotificationComposer
{
    private readonly IUnsyncableFileRegistry _registry;

    public FileSyncBlockedNotificationComposer(IUnsyncableFileRegistry registry)
    {
        _registry = registry;
    }

    public NotificationCategory Category => NotificationCategory.Sync;

    // Collapse every FileId into one toast, greatly decreasing the spam
    public NotificationPolicy Policy { get; } = NotificationPolicy.Default with
    {
        CollapseScope = ToastCollapseScope.Category
    };

    // Nothing to show once the registry is already empty (e.g. by the time a delayed window flushes)
    public ToastRequest? Compose(NotificationBatch batch)
    {
        // The title counts files still in the registry, not events in the batch, so it can differ
        // from batch.Events.Count.
        var fileCount = _registry.Files.Count;
        if (fileCount == 0)
        {
            return null;
        }

        return new ToastRequest(
            Title: fileCount == 1 ? SingleFileTitle() : string.Format(Translations.FileSyncBlockedToastTitleMultipleFiles, fileCount),
            Description: Translations.FileSyncBlockedToastDescription,
            ActivationArgs: new Dictionary<string, string> { ["action"] = "open" });
    }

    private string SingleFileTitle()
    {
        // The registry is known to be non-empty here, but the file it returns may have no
        // resolvable path, in which case the generic single-file title is used.
        var first = _registry.Files.FirstOrDefault();
        // An unresolved path gives an empty name, which falls back to the untitled text.
        var name = Path.GetFileName(_registry.TryResolvePath(first.Key));
        return string.IsNullOrEmpty(name)
            ? Translations.FileSyncBlockedToastTitleSingleFile
            : string.Format(Translations.FileSyncBlockedToastTitleNamedFile, name);
    }
}
