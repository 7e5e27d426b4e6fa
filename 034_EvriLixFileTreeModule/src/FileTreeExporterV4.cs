/*
 * Exports two node trees as indented JSON: the tree under the root journal and the tree under the
 * shared-root journal. For each tree it fetches the top node, then GetChildrenFor walks the tree
 * depth-first through ListNodes, copying each node's fields into an ExportedNode. Every child list
 * is fully awaited into an array before its parent is built, so the whole tree is in memory before
 * serialization. The output is a two-element array, with the root tree first and the shared-root
 * tree second.
 */
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Core.JsonConverters;
using EvriLix.Shared.Data;

namespace EvriLix.FileTreeModule;

/// <summary>
/// Implements two exporter interfaces of the same name: one from this module's namespace and one
/// from the shared contracts.
/// </summary>
internal class FileTreeExporterV4 : IFileTreeExporter, EvriLix.Shared.Contracts.FileTreeManager.IFileTreeExporter
{
    private readonly IRalveRiaJournalInfo _journalInfo;
    private readonly IRalveRiaJournalNodeOperations _nodeOperations;

    public FileTreeExporterV4(IRalveRiaJournalInfo journalInfo, IRalveRiaJournalNodeOperations nodeOperations)
    {
        _journalInfo = journalInfo;
        _nodeOperations = nodeOperations;
    }

    /// <summary>
    /// Everything runs one step after another: the root tree is listed completely before the shared
    /// root is even fetched.
    /// </summary>
    public async Task<string> Export()
    {
        var rootJournalId = _journalInfo.RootJournalId;
        // The root journal id is passed both as the journal and as the node to look up.
        var rootParent = await _nodeOperations.FindNodeRaw(rootJournalId, rootJournalId);
        var root = new ExportedNode
        {
            Children = await GetChildrenFor(rootParent).ToArrayAsync(),
            Reference = rootParent.Reference,
            NodeId = rootParent.NodeId,
            Name = rootParent.Name,
            Size = rootParent.Size,
            HasThumbnail = rootParent.HasThumbnail,
            NodeType = rootParent.NodeType,
            ModTime = rootParent.ModTime,
            LocalNodeInfo = rootParent.LocalNodeInfo
        };

        var sharedRootJournalId = _journalInfo.SharedRootJournalId;
        var sharedRootParent = await _nodeOperations.FindNodeRaw(sharedRootJournalId, sharedRootJournalId);
        var sharedRoot = new ExportedNode
        {
            Children = await GetChildrenFor(sharedRootParent).ToArrayAsync(),
            Reference = sharedRootParent.Reference,
            NodeId = sharedRootParent.NodeId,
            Name = sharedRootParent.Name,
            Size = sharedRootParent.Size,
            HasThumbnail = sharedRootParent.HasThumbnail,
            NodeType = sharedRootParent.NodeType,
            ModTime = sharedRootParent.ModTime,
            LocalNodeInfo = sharedRootParent.LocalNodeInfo
        };

        // This order fixes the array positions in the JSON: index 0 is the root tree and index 1
        // is the shared-root tree.
        var data = new[] { root, sharedRoot };
        var options = new JsonSerializerOptions();
        // Enum values such as NodeType are written as camelCase strings rather than numbers.
        options.Converters.Add(new JsonStringEnumConverter(JsonNamingPolicy.CamelCase));
        options.Converters.Add(new LocalNodeInfoConverter());
        options.WriteIndented = true;

        return await data.FromObjectToJson(options);
    }

    /// <summary>
    /// Recurses once per child, so the call depth grows with the tree depth. A node for which
    /// ListNodes yields nothing gets an empty Children array.
    /// </summary>
    private async IAsyncEnumerable<ExportedNode> GetChildrenFor(Node parent)
    {
        foreach (var child in await _nodeOperations.ListNodes(parent))
        {
            yield return new ExportedNode
            {
                Children = await GetChildrenFor(child).ToArrayAsync(),
                Reference = child.Reference,
                NodeId = child.NodeId,
                Name = child.Name,
                Size = child.Size,
                HasThumbnail = child.HasThumbnail,
                NodeType = child.NodeType,
                ModTime = child.ModTime,
                LocalNodeInfo = child.LocalNodeInfo
            };
        }
    }
}
