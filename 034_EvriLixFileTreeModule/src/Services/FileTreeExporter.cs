/*
 * Serializes the manager's file tree into indented JSON. Export maps each child of the root node,
 * sorted by path, into an exported node, recursing through every level in the same path order,
 * then serializes with camel-case enum strings and the local node info converter.
 */
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using EvriLix.Shared.Contracts.FileTreeManager;
using EvriLix.Shared.Core.Extensions;
using EvriLix.Shared.Core.JsonConverters;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;
using EvriLix.Shared.Data.Models.V4;
using ExportedNode = EvriLix.Shared.Data.ExportedNode;

namespace EvriLix.FileTreeModule.Services;

public class FileTreeExporter : IFileTreeExporter {
    private readonly IFileTreeManager _fileTreeManager;

    public FileTreeExporter(IFileTreeManager fileTreeManager) => _fileTreeManager = fileTreeManager;

    public async Task<string> Export() {
        // The root node itself is not exported, only its children, so the JSON is an array of
        // top-level nodes.
        var exportedChildren = _fileTreeManager.FileTree.Children.Values
            .OrderBy(c => c.Path)
            .Select(MapToExportedNode)
            .ToArray();

        var options = new JsonSerializerOptions();
        options.Converters.Add(new JsonStringEnumConverter(JsonNamingPolicy.CamelCase));
        options.Converters.Add(new LocalNodeInfoConverter());
        options.WriteIndented = true;

        return await exportedChildren.FromObjectToJson(options);
    }

    /// <summary>
    /// Only FileTreeFile nodes get a size and a thumbnail flag; any other node is typed Folder with
    /// size 0.
    /// </summary>
    private static ExportedNode MapToExportedNode(FileTreeNode node) => new() {
        Reference = new NodeReference(node.LockerId, 0),
        NodeId = node.Id,
        Name = GetNameFromPath(node.Path),
        Size = node is FileTreeFile file ? file.Size : 0,
        HasThumbnail = node is FileTreeFile f && f.ThumbnailMetadata is not null,
        NodeType = node is FileTreeFile ? NodeType.File : NodeType.Folder,
        ModTime = DateTimeOffset.FromUnixTimeSeconds(node.ModTime),
        LocalNodeInfo = null,
        Children = node.Children.Values
            .OrderBy(c => c.Path)
            .Select(MapToExportedNode)
            .ToArray(),
    };

    private static string GetNameFromPath(string path) {
        if (string.IsNullOrEmpty(path)) return ".";

        // Both separator styles split, and empty segments drop, so "a/b/" gives "b" and "/" gives
        // ".".
        var parts = path.Split(['/', '\\'], StringSplitOptions.RemoveEmptyEntries);
        return parts.Length == 0 ? "." : parts[^1];
    }
}
