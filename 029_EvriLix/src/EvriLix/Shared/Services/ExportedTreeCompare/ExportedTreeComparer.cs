/*
 * Compares two exported node trees, each given as a JSON array of ExportedNode roots, and reports
 * the slash-joined name paths that exist in only one tree. Each tree is flattened into a map from
 * path to (NodeId, NodeType), and the keys of each map are then checked against the other. Only
 * the presence of a path is compared, so a node whose path matches but whose id or type differs
 * produces no diff.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using EvriLix.Shared.Core.JsonConverters;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;

namespace EvriLix.Shared.Services.ExportedTreeCompare;

public class ExportedTreeComparer : IExportedTreeComparer
{
    private static readonly JsonSerializerOptions SerializerOptions = CreateSerializerOptions();

    private static JsonSerializerOptions CreateSerializerOptions()
    {
        return new JsonSerializerOptions
        {
            Converters = { new JsonStringEnumConverter(JsonNamingPolicy.CamelCase), new LocalNodeInfoConverter() }
        };
    }

    public IReadOnlyList<TreeDiffItem> Compare(string v3Json, string v4Json)
    {
        // A literal JSON null deserializes to null and is rejected here; malformed JSON throws
        // from the serializer itself.
        ExportedNode[] v3Roots = JsonSerializer.Deserialize<ExportedNode[]>(v3Json, SerializerOptions)
            ?? throw new JsonException("V3 JSON did not deserialize to an array of nodes.");

        ExportedNode[]? v4Roots = JsonSerializer.Deserialize<ExportedNode[]>(v4Json, SerializerOptions);
        if (v4Roots == null)
        {
            throw new JsonException("V4 JSON did not deserialize to an array of nodes.");
        }

        Dictionary<string, (Guid NodeId, NodeType NodeType)> v3Map = FlattenToPathMap(v3Roots);
        Dictionary<string, (Guid NodeId, NodeType NodeType)> v4Map = FlattenToPathMap(v4Roots);

        var diffs = new List<TreeDiffItem>();

        // Nodes missing in V4 are listed first and extra V4 nodes second, each group in dictionary
        // enumeration order.
        foreach (var (path, (nodeId, nodeType)) in v3Map)
        {
            if (!v4Map.ContainsKey(path))
            {
                diffs.Add(new TreeDiffItem(path, TreeDiffStatus.MissingInV4, nodeId, nodeType));
            }
        }

        foreach (var (path, (nodeId, nodeType)) in v4Map)
        {
            if (!v3Map.ContainsKey(path))
            {
                diffs.Add(new TreeDiffItem(path, TreeDiffStatus.ExtraInV4, nodeId, nodeType));
            }
        }

        return diffs;
    }

    private static Dictionary<string, (Guid NodeId, NodeType NodeType)> FlattenToPathMap(ExportedNode[] roots)
    {
        var map = new Dictionary<string, (Guid, NodeType)>();
        foreach (ExportedNode root in roots)
        {
            FlattenRecursive(root, "", map);
        }

        return map;
    }

    private static void FlattenRecursive(
        ExportedNode node,
        string parentPath,
        Dictionary<string, (Guid NodeId, NodeType NodeType)> map)
    {
        // Roots start with an empty parent path, so a root "A" with a child "B" gives the keys "A"
        // and "A/B".
        string currentPath = string.IsNullOrEmpty(parentPath) ? node.Name : $"{parentPath}/{node.Name}";
        // Because the indexer assigns rather than adds, duplicate paths such as two siblings with
        // the same name keep only the last node's id and type instead of throwing.
        map[currentPath] = (node.NodeId, node.NodeType);

        foreach (ExportedNode child in node.Children)
        {
            FlattenRecursive(child, currentPath, map);
        }
    }
}

/// <summary>
/// One path found in only one tree, carrying the id and type from the tree that contains it.
/// </summary>
public record TreeDiffItem(string Path, TreeDiffStatus Status, Guid NodeId, NodeType NodeType);
