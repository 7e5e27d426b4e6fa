/*
 * Defines serializable, read-only records that describe journal nodes and the results built around
 * them, plus abstract transactions that deliver those results asynchronously. Node and SlimNode
 * hold a reference, an id, a name, a size, a type, a modification time, a mounted root and opaque
 * local bytes. SearchMatch, SoftDeletedNode, TracedNode and TracedBackMarkedNode each pair a Node
 * with extra data. Each transaction type exposes Result, Cancel and AttachProgressListener. Its
 * FromCppOpt turns a native pointer into a managed instance, or into null when the first word at
 * that pointer is zero.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
namespace ralveria
{
/// <summary>
/// Reference and MountedRoot are both NodeReference values, each a journal Uuid plus a sequence,
/// while ParentId is a plain Uuid. No field is validated, so null references and empty names pass
/// through unchanged.
/// </summary>
[Serializable]
public class Node
{
    private NodeReference _reference;
    private Uuid _nodeId;
    private Uuid _parentId;
    private string _name;
    private long _size;
    private bool _hasThumbnail;
    private NodeType _nodeType;
    private long _modTime;
    private NodeReference _mountedRoot;
    /// <summary>
    /// The array handed to the constructor is the same one LocalNodeInfo returns, so any writes to
    /// it are shared.
    /// </summary>
    private byte[] _localNodeInfo;
    public NodeReference Reference
    {
        get
        {
            return this._reference;
        }
    }
    public Uuid NodeId
    {
        get
        {
            return this._nodeId;
        }
    }
    public Uuid ParentId
    {
        get
        {
            return this._parentId;
        }
    }
    public string Name
    {
        get
        {
            return this._name;
        }
    }
    public long Size
    {
        get
        {
            return this._size;
        }
    }
    public bool HasThumbnail
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return this._hasThumbnail;
        }
    }
    public NodeType NodeType
    {
        get
        {
            return this._nodeType;
        }
    }
    public long ModTime
    {
        get
        {
            return this._modTime;
        }
    }
    public NodeReference MountedRoot
    {
        get
        {
            return this._mountedRoot;
        }
    }
    public byte[] LocalNodeInfo
    {
        get
        {
            return this._localNodeInfo;
        }
    }
    public Node(NodeReference reference, Uuid nodeId, Uuid parentId, string name, long size, [MarshalAs(UnmanagedType.U1)] bool hasThumbnail, NodeType nodeType, long modTime, NodeReference mountedRoot, byte[] localNodeInfo)
    {
        this._reference = reference;
        this._nodeId = nodeId;
        this._parentId = parentId;
        this._name = name;
        this._size = size;
        this._hasThumbnail = hasThumbnail;
        this._nodeType = nodeType;
        this._modTime = modTime;
        this._mountedRoot = mountedRoot;
        this._localNodeInfo = localNodeInfo;
    }
    public override string ToString()
    {
        // Ten values go through an object array. LocalNodeInfo prints as System.Byte[] rather than
        // its contents, and a null MountedRoot prints as empty text, as in "MountedRoot,
        // LocalNodeInfoSystem.Byte[]}".
        string result = string.Format("Node {{Reference{0}, NodeId{1}, ParentId{2}, Name{3}, Size{4}, HasThumbnail{5}, NodeType{6}, ModTime{7}, MountedRoot{8}, LocalNodeInfo{9}}}", new object[]
        {
            this._reference,
            this._nodeId,
            this._parentId,
            this._name,
            this._size,
            this._hasThumbnail,
            this._nodeType,
            this._modTime,
            this._mountedRoot,
            this._localNodeInfo
        });
        GC.KeepAlive(this);
        return result;
    }
}
/// <summary>
/// Groups a journal Uuid, a name and a parent Uuid without checking them against each other.
/// ToString copies the three into locals and prints each one directly after its label.
/// </summary>
[Serializable]
public class NodeDestination
{
    private Uuid _journalId;
    private string _name;
    private Uuid _parentId;
    public Uuid JournalId
    {
        get
        {
            return this._journalId;
        }
    }
    public string Name
    {
        get
        {
            return this._name;
        }
    }
    public Uuid ParentId
    {
        get
        {
            return this._parentId;
        }
    }
    public NodeDestination(Uuid journalId, string name, Uuid parentId)
    {
        this._journalId = journalId;
        this._name = name;
        this._parentId = parentId;
    }
    public override string ToString()
    {
        Uuid parentId = this._parentId;
        string name = this._name;
        Uuid journalId = this._journalId;
        string result = string.Format("NodeDestination {{JournalId{0}, Name{1}, ParentId{2}}}", journalId, name, parentId);
        GC.KeepAlive(this);
        return result;
    }
}
public abstract class NodeTransaction
{
    /// <summary>
    /// The task's value is a Result that wraps the Node, not the Node itself, so callers unwrap it
    /// twice.
    /// </summary>
    public abstract global::System.Threading.Tasks.Task<Result<Node>> Result();
    public abstract void Cancel();
    public abstract void AttachProgressListener(ProgressListener listener);
    internal static unsafe NodeTransaction FromCppOpt(StdLib.CppNodeTransaction* cpp)
    {
        uint hasValue;
        // The first 8 bytes at cpp decide: non-zero goes to Module1.ygt and zero gives null.
        // hasValue is only ever 1 or 0, so the cast to byte keeps that value.
        if (*(long*)cpp != 0L)
        {
            hasValue = 1U;
        }
        else
        {
            hasValue = 0U;
        }
        return (byte)hasValue != 0 ? Module1.ygt(cpp) : null;
    }
    internal static unsafe NodeTransaction FromCpp(StdLib.CppNodeTransaction* cpp)
    {
        return NodeTransaction.FromCppOpt(cpp);
    }
}
/// <summary>
/// Pairs a matched Node with a long distance. Nothing here bounds or orders the distance, so any
/// value, negative included, is kept as given.
/// </summary>
[Serializable]
public class SearchMatch
{
    private Node _node;
    private long _distance;
    public Node Node
    {
        get
        {
            return this._node;
        }
    }
    public long Distance
    {
        get
        {
            return this._distance;
        }
    }
    public SearchMatch(Node node, long distance)
    {
        this._node = node;
        this._distance = distance;
    }
    public override string ToString()
    {
        Node node = this._node;
        long distance = this._distance;
        // The node part expands through Node.ToString, so one line embeds the full node text, e.g.
        // SearchMatch {NodeNode {...}, Distance7}.
        string result = string.Format("SearchMatch {{Node{0}, Distance{1}}}", node, distance);
        GC.KeepAlive(this);
        return result;
    }
}
/// <summary>
/// Holds a list of matches and a separate int count. The constructor does not tie TotalMatches to
/// Matches.Count, so the two can differ, for example 3 listed matches with TotalMatches 120.
/// </summary>
[Serializable]
public class SearchResult
{
    private List<SearchMatch> _matches;
    private int _totalMatches;
    public List<SearchMatch> Matches
    {
        get
        {
            return this._matches;
        }
    }
    public int TotalMatches
    {
        get
        {
            return this._totalMatches;
        }
    }
    public SearchResult(List<SearchMatch> matches, int totalMatches)
    {
        this._matches = matches;
        this._totalMatches = totalMatches;
    }
    public override string ToString()
    {
        List<SearchMatch> matches = this._matches;
        int totalMatches = this._totalMatches;
        // Matches prints as the List type name rather than its items, so the only count shown
        // comes from TotalMatches.
        string result = string.Format("SearchResult {{Matches{0}, TotalMatches{1}}}", matches, totalMatches);
        GC.KeepAlive(this);
        return result;
    }
}
public abstract class SearchResultTransaction
{
    public abstract global::System.Threading.Tasks.Task<Result<SearchResult>> Result();
    public abstract void Cancel();
    public abstract void AttachProgressListener(ProgressListener listener);
    internal static unsafe SearchResultTransaction FromCppOpt(StdLib.CppSearchResultTransaction* cpp)
    {
        uint hasValue;
        // Module1.zdo converts a present native search transaction; a zero first word returns
        // null, and FromCpp passes that on unchanged.
        if (*(long*)cpp != 0L)
        {
            hasValue = 1U;
        }
        else
        {
            hasValue = 0U;
        }
        return (byte)hasValue != 0 ? Module1.zdo(cpp) : null;
    }
    internal static unsafe SearchResultTransaction FromCpp(StdLib.CppSearchResultTransaction* cpp)
    {
        return SearchResultTransaction.FromCppOpt(cpp);
    }
}
/// <summary>
/// Keeps a journal Uuid and a node Uuid together as one value, printed as SearchRoot
/// {JournalId&lt;uuid&gt;, NodeId&lt;uuid&gt;}.
/// </summary>
[Serializable]
public class SearchRoot
{
    private Uuid _journalId;
    private Uuid _nodeId;
    public Uuid JournalId
    {
        get
        {
            return this._journalId;
        }
    }
    public Uuid NodeId
    {
        get
        {
            return this._nodeId;
        }
    }
    public SearchRoot(Uuid journalId, Uuid nodeId)
    {
        this._journalId = journalId;
        this._nodeId = nodeId;
    }
    public override string ToString()
    {
        Uuid nodeId = this._nodeId;
        Uuid journalId = this._journalId;
        string result = string.Format("SearchRoot {{JournalId{0}, NodeId{1}}}", journalId, nodeId);
        GC.KeepAlive(this);
        return result;
    }
}
[Serializable]
public class SearchSettings
{
    private string _pattern;
    private SearchRoot _root;
    /// <summary>
    /// A null limit means no value was given, and string.Format prints it as empty text, as in
    /// SearchSettings {Patterndoc, Root..., MatchesLimit}; a limit of 50 prints as MatchesLimit50.
    /// </summary>
    private int? _matchesLimit;
    public string Pattern
    {
        get
        {
            return this._pattern;
        }
    }
    public SearchRoot Root
    {
        get
        {
            return this._root;
        }
    }
    public int? MatchesLimit
    {
        get
        {
            return this._matchesLimit;
        }
    }
    public SearchSettings(string pattern, SearchRoot root, int? matchesLimit)
    {
        this._pattern = pattern;
        this._root = root;
        this._matchesLimit = matchesLimit;
    }
    public override string ToString()
    {
        int? matchesLimit = this._matchesLimit;
        SearchRoot root = this._root;
        string pattern = this._pattern;
        string result = string.Format("SearchSettings {{Pattern{0}, Root{1}, MatchesLimit{2}}}", pattern, root, matchesLimit);
        GC.KeepAlive(this);
        return result;
    }
}
/// <summary>
/// Has the same fields as Node except ParentId, and is built and formatted the same way with nine
/// values instead of ten.
/// </summary>
[Serializable]
public class SlimNode
{
    private NodeReference _reference;
    private Uuid _nodeId;
    private string _name;
    private long _size;
    private bool _hasThumbnail;
    private NodeType _nodeType;
    private long _modTime;
    private NodeReference _mountedRoot;
    private byte[] _localNodeInfo;
    public NodeReference Reference
    {
        get
        {
            return this._reference;
        }
    }
    public Uuid NodeId
    {
        get
        {
            return this._nodeId;
        }
    }
    public string Name
    {
        get
        {
            return this._name;
        }
    }
    public long Size
    {
        get
        {
            return this._size;
        }
    }
    public bool HasThumbnail
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return this._hasThumbnail;
        }
    }
    public NodeType NodeType
    {
        get
        {
            return this._nodeType;
        }
    }
    public long ModTime
    {
        get
        {
            return this._modTime;
        }
    }
    public NodeReference MountedRoot
    {
        get
        {
            return this._mountedRoot;
        }
    }
    public byte[] LocalNodeInfo
    {
        get
        {
            return this._localNodeInfo;
        }
    }
    public SlimNode(NodeReference reference, Uuid nodeId, string name, long size, [MarshalAs(UnmanagedType.U1)] bool hasThumbnail, NodeType nodeType, long modTime, NodeReference mountedRoot, byte[] localNodeInfo)
    {
        this._reference = reference;
        this._nodeId = nodeId;
        this._name = name;
        this._size = size;
        this._hasThumbnail = hasThumbnail;
        this._nodeType = nodeType;
        this._modTime = modTime;
        this._mountedRoot = mountedRoot;
        this._localNodeInfo = localNodeInfo;
    }
    public override string ToString()
    {
        string result = string.Format("SlimNode {{Reference{0}, NodeId{1}, Name{2}, Size{3}, HasThumbnail{4}, NodeType{5}, ModTime{6}, MountedRoot{7}, LocalNodeInfo{8}}}", new object[]
        {
            this._reference,
            this._nodeId,
            this._name,
            this._size,
            this._hasThumbnail,
            this._nodeType,
            this._modTime,
            this._mountedRoot,
            this._localNodeInfo
        });
        GC.KeepAlive(this);
        return result;
    }
}
/// <summary>
/// Wraps a Node with two long values, DeletedAt and ExpiresAt. The constructor does not check that
/// ExpiresAt comes after DeletedAt, so any pair is accepted.
/// </summary>
[Serializable]
public class SoftDeletedNode
{
    private Node _node;
    private long _deletedAt;
    private long _expiresAt;
    public Node Node
    {
        get
        {
            return this._node;
        }
    }
    public long DeletedAt
    {
        get
        {
            return this._deletedAt;
        }
    }
    public long ExpiresAt
    {
        get
        {
            return this._expiresAt;
        }
    }
    public SoftDeletedNode(Node node, long deletedAt, long expiresAt)
    {
        this._node = node;
        this._deletedAt = deletedAt;
        this._expiresAt = expiresAt;
    }
    public override string ToString()
    {
        long expiresAt = this._expiresAt;
        long deletedAt = this._deletedAt;
        Node node = this._node;
        string result = string.Format("SoftDeletedNode {{Node{0}, DeletedAt{1}, ExpiresAt{2}}}", node, deletedAt, expiresAt);
        GC.KeepAlive(this);
        return result;
    }
}
/// <summary>
/// Pairs a NodeReference with raw data bytes held by reference. ToString shows the array as
/// System.Byte[], so the text never contains the bytes themselves.
/// </summary>
[Serializable]
public class Thumbnail
{
    private NodeReference _node;
    private byte[] _data;
    public NodeReference Node
    {
        get
        {
            return this._node;
        }
    }
    public byte[] Data
    {
        get
        {
            return this._data;
        }
    }
    public Thumbnail(NodeReference node, byte[] data)
    {
        this._node = node;
        this._data = data;
    }
    public override string ToString()
    {
        NodeReference node = this._node;
        byte[] data = this._data;
        string result = string.Format("Thumbnail {{Node{0}, Data{1}}}", node, data);
        GC.KeepAlive(this);
        return result;
    }
}
public abstract class ThumbnailsTransaction
{
    /// <summary>
    /// The result is nested: the outer task yields a Result holding a list, and each entry is its
    /// own task yielding a Result of one Thumbnail, so entries complete or fail independently.
    /// </summary>
    public abstract global::System.Threading.Tasks.Task<Result<List<Task<Result<Thumbnail>>>>> Result();
    public abstract void Cancel();
    public abstract void AttachProgressListener(ProgressListener listener);
    internal static unsafe ThumbnailsTransaction FromCppOpt(StdLib.CppThumbnailsTransaction* cpp)
    {
        uint hasValue;
        // Module1.aavy handles the non-zero case, and a zero first word yields null.
        if (*(long*)cpp != 0L)
        {
            hasValue = 1U;
        }
        else
        {
            hasValue = 0U;
        }
        return (byte)hasValue != 0 ? Module1.aavy(cpp) : null;
    }
    internal static unsafe ThumbnailsTransaction FromCpp(StdLib.CppThumbnailsTransaction* cpp)
    {
        return ThumbnailsTransaction.FromCppOpt(cpp);
    }
}
/// <summary>
/// Pairs a Node with a TraceBackResolution. That type differs from the TraceResolution used by
/// TracedNode, so the two records are not interchangeable.
/// </summary>
[Serializable]
public class TracedBackMarkedNode
{
    private Node _node;
    private TraceBackResolution _resolution;
    public Node Node
    {
        get
        {
            return this._node;
        }
    }
    public TraceBackResolution Resolution
    {
        get
        {
            return this._resolution;
        }
    }
    public TracedBackMarkedNode(Node node, TraceBackResolution resolution)
    {
        this._node = node;
        this._resolution = resolution;
    }
    public override string ToString()
    {
        Node node = this._node;
        TraceBackResolution resolution = this._resolution;
        string result = string.Format("TracedBackMarkedNode {{Node{0}, Resolution{1}}}", node, resolution);
        GC.KeepAlive(this);
        return result;
    }
}
public abstract class TracedBackMarkedNodeTransaction
{
    public abstract global::System.Threading.Tasks.Task<Result<TracedBackMarkedNode>> Result();
    public abstract void Cancel();
    public abstract void AttachProgressListener(ProgressListener listener);
    internal static unsafe TracedBackMarkedNodeTransaction FromCppOpt(StdLib.CppTracedBackMarkedNodeTransaction* cpp)
    {
        uint hasValue;
        // Converted through Module1.abim when the first word at cpp is non-zero, and null
        // otherwise.
        if (*(long*)cpp != 0L)
        {
            hasValue = 1U;
        }
        else
        {
            hasValue = 0U;
        }
        return (byte)hasValue != 0 ? Module1.abim(cpp) : null;
    }
    internal static unsafe TracedBackMarkedNodeTransaction FromCpp(StdLib.CppTracedBackMarkedNodeTransaction* cpp)
    {
        return TracedBackMarkedNodeTransaction.FromCppOpt(cpp);
    }
}
/// <summary>
/// Pairs a Node with a TraceResolution, printed as TracedNode {Node&lt;node text&gt;,
/// Resolution&lt;value&gt;}, where the node part expands through Node.ToString.
/// </summary>
[Serializable]
public class TracedNode
{
    private Node _node;
    private TraceResolution _resolution;
    public Node Node
    {
        get
        {
            return this._node;
        }
    }
    public TraceResolution Resolution
    {
        get
        {
            return this._resolution;
        }
    }
    public TracedNode(Node node, TraceResolution resolution)
    {
        this._node = node;
        this._resolution = resolution;
    }
    public override string ToString()
    {
        Node node = this._node;
        TraceResolution resolution = this._resolution;
        string result = string.Format("TracedNode {{Node{0}, Resolution{1}}}", node, resolution);
        GC.KeepAlive(this);
        return result;
    }
}
public abstract class TracedNodeTransaction
{
    public abstract global::System.Threading.Tasks.Task<Result<TracedNode>> Result();
    public abstract void Cancel();
    public abstract void AttachProgressListener(ProgressListener listener);
    internal static unsafe TracedNodeTransaction FromCppOpt(StdLib.CppTracedNodeTransaction* cpp)
    {
        uint hasValue;
        // Follows the same pattern as the other converters: a non-zero first word goes to
        // Module1.abou, zero gives null, and FromCpp returns whatever this method returns.
        if (*(long*)cpp != 0L)
        {
            hasValue = 1U;
        }
        else
        {
            hasValue = 0U;
        }
        return (byte)hasValue != 0 ? Module1.abou(cpp) : null;
    }
    internal static unsafe TracedNodeTransaction FromCpp(StdLib.CppTracedNodeTransaction* cpp)
    {
        return TracedNodeTransaction.FromCppOpt(cpp);
    }
}
}
