/*
 * Records a removed Node with its deletion time and kind, all set once in the constructor and
 * exposed read-only.
 */
using System;

namespace ralveria;

[Serializable]
public class DeletedNode
{
    private Node _node;
    private long _deletedAt;
    private DeletionType _deletionType;

    public Node Node
    {
        get
        {
            return _node;
        }
    }

    public long DeletedAt
    {
        get
        {
            return _deletedAt;
        }
    }

    public DeletionType DeletionType
    {
        get
        {
            return _deletionType;
        }
    }

    public DeletedNode(Node node, long deletedAt, DeletionType deletionType)
    {
        _node = node;
        _deletedAt = deletedAt;
        _deletionType = deletionType;
    }

    public override string ToString()
    {
        // Doubled braces print literal braces, and each value follows its label directly, so a
        // deletedAt of 42 appears as "DeletedAt42".
        string result = $"DeletedNode {{Node{_node}, DeletedAt{_deletedAt}, DeletionType{_deletionType}}}";
        GC.KeepAlive(this);
        return result;
    }
}
