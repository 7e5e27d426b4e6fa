/*
 * Serializes the built file tree as indented JSON. Each locker under the root, ordered by path,
 * becomes an ExportedNode, and MapToExportedNode recurses into children in the same order.
 */
using EvriLix.Shared.Contracts;

namespace EvriLix.FileTreeModule;

using System;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using EvriLix.Shared.Core;
using EvriLix.Shared.Core.JsonConverters;
using EvriLix.Shared.Data;
using System.Threading.Tasks;

public class FileTreeExporter : IFileTreeExporter, EvriLix.Shared.Contracts.FileTreeManager.IFileTreeExporter
{
    private readonly IFileTreeManager _fileTreeManager;
    public FileTreeExporter(IFileTreeManager fileTreeManager)
    {
        _fileTreeManager = fileTreeManager;
    }

    public async Task<string> Export()
    {
        var exportedNodes = _fileTreeManager.FileTree.Children.Values
            .OrderBy(c => c.Path)
            .Select(MapToExportedNode)
            .ToArray();

        var Options = new JsonSerializerOptions();
        // Enums are written as camelCase strings, and integer values are still accepted when
        // reading.
        Options.Converters.Add(new JsonStringEnumConverter(JsonNamingPolicy.CamelCase, allowIntegerValues: true));
        Options.Converters.Add(new LocalNodeInfoConverter());
        Options.WriteIndented = true;

        return await EvriLix.Shared.Core.JsonExtensions.FromObjectToJson(exportedNodes ,jsonSerializerOptions: Options);
    }

    private static ExportedNode MapToExportedNode(FileTreeNode node)
    {
        // Directories get size 0 and no thumbnail, and node type is File only for FileTreeFile.
        // ModTime is read as Unix seconds. The reference always pairs the node's locker id with 0.
        return new ExportedNode
        {
            Reference = new NodeReference(node.LockerId, 0),
            NodeId = node.Id,
            Name = GetNameFromPath(node.Path),
            Size = node is FileTreeFile file ? file.Size : 0,
            HasThumbnail = node is FileTreeFile f && f.ThumbnailMetadata != null,
            NodeType = node is FileTreeFile ? NodeType.File : NodeType.Directory,
            ModTime = DateTimeOffset.FromUnixTimeSeconds(node.ModTime),
            LocalNodeInfo = null,
            Children = node.Children.Values
                .OrderBy(c => c.Path)
                .Select(MapToExportedNode)
                .ToArray()
        };
    }

    /// <summary>
    /// Returns the last segment after splitting on either slash, so "Docs/sub/" gives "sub". An
    /// empty path, or one made only of separators, gives ".".
    /// </summary>
    private static string GetNameFromPath(string path)
    {
        // Extract the last part of the path as the name
        if (string.IsNullOrEmpty(path))
            return ".";

        var parts = path.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
        return parts.Length > 0 ? parts[^1] : ".";
    }
}
