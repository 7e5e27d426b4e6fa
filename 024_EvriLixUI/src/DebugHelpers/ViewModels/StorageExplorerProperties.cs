/*
 * Turns a local tree item or a remote node into a titled list of name/value rows for a detail
 * view. Local rows combine the item's cached entry, an optional freshly read entry and optional
 * placeholder info. Remote rows come from reflecting over the public instance properties of Node.
 * Both kinds add a Failure row when one is present and share one value formatter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using EvriLix.Shared.Data;

namespace EvriLix.UI.DebugHelpers.ViewModels;

public abstract record StorageExplorerDetail(
    string Title,
    IReadOnlyList<StorageExplorerProperty> Properties)
{
    public static LocalItemDetail CreateForLocal(LocalTreeItemViewModel item, StandardPlaceholderInfo<FileIdentityV4>? placeholder, FileSystemEntry? freshEntry)
    {
        // Each of these three values prefers the freshly read entry and falls back to the cached
        // one; Name, FileId and IsDirectory always come from the cached item.
        var attributes = freshEntry?.Attributes ?? item.Entry.Attributes;
        var length = freshEntry?.Length ?? item.Entry.Length;
        var reparsePointTag = freshEntry?.ReparsePointTag ?? item.Entry.ReparsePointTag;

        var properties = new List<StorageExplorerProperty>
        {
            new("Name", item.Name),
            new("Path", item.FullPath),
            new("IsDirectory", item.IsDirectory.ToString()),
            new("Length", length.ToString(CultureInfo.InvariantCulture)),
            new("Attributes", $"{attributes} (0x{(uint)attributes:X8})"),
            new("FileId", item.Entry.FileId.ToString()),
            new("ReparsePointTag", $"0x{reparsePointTag:X8}"),
        };

        // Placeholder rows are added only when placeholder info was supplied.
        if (placeholder is not null)
        {
            properties.Add(new("PlaceholderPinState", placeholder.PinState.ToString()));
            properties.Add(new("PlaceholderInSyncState", placeholder.InSyncState.ToString()));
            properties.Add(new("PlaceholderSyncRootFileId", placeholder.SyncRootFileId.ToString()));
            properties.Add(new("PlaceholderIdentity", FormatValue(placeholder.FileIdentity)));
            properties.Add(new("OnDiskDataSize", placeholder.OnDiskDataSize.ToString(CultureInfo.InvariantCulture)));
            properties.Add(new("ValidatedDataSize", placeholder.ValidatedDataSize.ToString(CultureInfo.InvariantCulture)));
            properties.Add(new("ModifiedDataSize", placeholder.ModifiedDataSize.ToString(CultureInfo.InvariantCulture)));
            properties.Add(new("PropertiesSize", placeholder.PropertiesSize.ToString(CultureInfo.InvariantCulture)));
        }

        if (item.Failure is not null)
        {
            properties.Add(new("Failure", item.Failure.ToString()));
        }

        return new(item.Name, properties);
    }

    public static RemoteNodeDetail CreateForNode(RemoteTreeItemViewModel viewModel)
    {
        var node = viewModel.Node;
        // Rows are sorted by name, ignoring case, so their order does not depend on the order
        // reflection returns them in.
        var properties = typeof(Node)
            .GetProperties(BindingFlags.Instance | BindingFlags.Public)
            .OrderBy(p => p.Name, StringComparer.OrdinalIgnoreCase)
            .Select(
                p => new StorageExplorerProperty(
                    p.Name,
                    FormatValue(p.GetValue(node))))
            .ToList();

        // MarkedReference is always listed and shows "null" when absent, whereas Failure is added
        // only when set.
        properties.Add(new("MarkedReference", FormatValue(viewModel.MarkedReference)));

        if (viewModel.Failure is not null)
        {
            properties.Add(new("Failure", viewModel.Failure.ToString()));
        }

        return new(node.Name, properties);
    }

    private static string FormatValue(object? value)
    {
        // String must be matched before IEnumerable, because a string is enumerable and would
        // otherwise be joined character by character. Known identity types become one "Name:
        // value" line per field, other collections are formatted item by item and joined with
        // commas, and anything else goes through invariant-culture conversion.
        return value switch
        {
            null => "null",
            string text => text,
            LocalNodeInfo info => FormatNamedValues(
                ("FileId", info.FileId)),
            FileIdentity identity => FormatNamedValues(
                ("Id", identity.Id),
                ("LockerId", identity.LockerId),
                ("ModTime", identity.ModTime)),
            FileIdentityV4 identity => FormatNamedValues(
                ("NodeId", identity.NodeId),
                ("JournalId", identity.JournalId),
                ("Sequence", identity.Sequence),
                ("MountedRootJournalId", identity.MountedRootJournalId),
                ("MountedRootSequence", identity.MountedRootSequence)),
            NodeReference reference => FormatNamedValues(
                ("JournalId", reference.JournalId),
                ("Sequence", reference.Sequence)),
            IEnumerable enumerable => string.Join(", ", enumerable.Cast<object?>().Select(FormatValue)),
            _ => Convert.ToString(value, CultureInfo.InvariantCulture) ?? value.ToString() ?? string.Empty,
        };
    }

    private static string FormatNamedValues(params (string Name, object? Value)[] values)
    {
        // A JournalId of 5 and a Sequence of 2 give the two lines "JournalId: 5" and "Sequence:
        // 2".
        return string.Join(Environment.NewLine, values.Select(v => $"{v.Name}: {v.Value}"));
    }
}

public sealed record LocalItemDetail(
    string Title,
    IReadOnlyList<StorageExplorerProperty> Properties)
    : StorageExplorerDetail(Title, Properties);

public sealed record RemoteNodeDetail(
    string Title,
    IReadOnlyList<StorageExplorerProperty> Properties)
    : StorageExplorerDetail(Title, Properties);

/// <summary>
/// One display row, whose Value is already formatted text.
/// </summary>
public sealed record StorageExplorerProperty(string Name, string Value);
