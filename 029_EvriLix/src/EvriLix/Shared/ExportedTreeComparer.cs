/*
 * Compares two JSON exports of a node tree by path only. Each export is deserialized into an array
 * of roots, then flattened recursively into a map from a slash-joined name path to the node's id
 * and type. Paths that exist only in the first export are reported as MissingInV4, followed by
 * paths that exist only in the second as ExtraInV4. Paths present in both are never compared by id
 * or type.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using EvriLix.Shared.Core;
using EvriLix.Shared.Core.JsonConverters;
using EvriLix.Shared.Data;
using EvriLix.Shared.Services.ExportedTreeCompare;

namespace EvriLix.Shared;

public class ExportedTreeComparer : IExportedTreeComparer
{
    private static readonly JsonSerializerOptions SerializerOptions = CreateSerializerOptions();

    private static JsonSerializerOptions CreateSerializerOptions()
    {
        JsonSerializerOptions opts = new JsonSerializerOptions()
        {
            Converters =
            {
                new JsonStringEnumConverter(JsonNamingPolicy.CamelCase, allowIntegerValues: true),
                new LocalNodeInfoConverter(),
            },
        };
        return opts;
    }

    public IReadOnlyList<TreeDiffItem> Compare(string v3Json, string v4Json)
    {
        // A JSON literal null deserializes to null and is turned into a JsonException; malformed
        // JSON throws from Deserialize itself.
        ExportedNode[] v3Roots = JsonSerializer.Deserialize<ExportedNode[]>(v3Json, SerializerOptions)
                          ?? throw new JsonException("V3 JSON did not deserialize to an array of nodes.");

        ExportedNode[] v4Roots = JsonSerializer.Deserialize<ExportedNode[]>(v4Json, SerializerOptions)
                          ?? throw new JsonException("V4 JSON did not deserialize to an array of nodes.");

        Dictionary<string, (Guid NodeId, NodeType Type)> v3Paths = this.FlattenToPathMap(v3Roots);
        Dictionary<string, (Guid NodeId, NodeType Type)> v4Paths = this.FlattenToPathMap(v4Roots);

        List<TreeDiffItem> diff = new List<TreeDiffItem>();

        foreach (KeyValuePair<string, (Guid NodeId, NodeType Type)> entry in v3Paths)
        {
            string path = entry.Key;
            (Guid nodeId, NodeType type) = entry.Value;
            // Only presence matters: a path whose node id or type differs between the exports is
            // not reported.
            if (!v4Paths.ContainsKey(path))
            {
                diff.Add(new TreeDiffItem(path, TreeDiffStatus.MissingInV4, nodeId, type));
            }
        }

        foreach (KeyValuePair<string, (Guid NodeId, NodeType Type)> entry in v4Paths)
        {
            string path = entry.Key;
            (Guid nodeId, NodeType type) = entry.Value;
            if (!v3Paths.ContainsKey(path))
            {
                diff.Add(new TreeDiffItem(path, TreeDiffStatus.ExtraInV4, nodeId, type));
            }
        }

        return diff;
    }

    private Dictionary<string, (Guid NodeId, NodeType Type)> FlattenToPathMap(ExportedNode[] roots)
    {
        Dictionary<string, (Guid, NodeType)> map = new Dictionary<string, (Guid, NodeType)>();
        foreach (ExportedNode root in roots)
        {
            this.FlattenRecursive(root, string.Empty, map);
        }

        return map;
    }

    private void FlattenRecursive(
        ExportedNode node,
        string parentPath,
        Dictionary<string, (Guid NodeId, NodeType Type)> map)
    {
        // A root named "a" with a child "b" gives "a/b". An empty parent path, as for roots,
        // yields the bare name.
        string nodePath = string.IsNullOrEmpty(parentPath)
            ? node.Name
            : parentPath + "/" + node.Name;

        // The indexer overwrites, so when two nodes share a path, the later one in traversal order
        // wins and only one entry remains.
        map[nodePath] = (node.NodeId, node.NodeType);

        foreach (ExportedNode child in node.Children)
        {
            this.FlattenRecursive(child, nodePath, map);
        }
    }
}
