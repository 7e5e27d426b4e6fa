/*
 * Defines two serializable, read-only data records. NodeReference pairs a journal Uuid with a long
 * sequence. Invitation carries two Uuids, a name, a size, a thumbnail flag, a node type, an invite
 * time, an embedded NodeReference, a list of Uuids and permissions. Both store their constructor
 * arguments unchecked and build debug text with string.Format.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
namespace ralveria
{
[Serializable]
public class NodeReference
{
    private Uuid _journalId;
    private long _sequence;
    public Uuid JournalId
    {
        get
        {
            return this._journalId;
        }
    }
    public long Sequence
    {
        get
        {
            return this._sequence;
        }
    }
    public NodeReference(Uuid journalId, long sequence)
    {
        this._journalId = journalId;
        this._sequence = sequence;
    }
    public override string ToString()
    {
        Uuid journalId = this._journalId;
        long sequence = this._sequence;
        // For sequence 42 the output is NodeReference {JournalId<uuid text>, Sequence42}. Each
        // label runs straight into its value, and the doubled braces print as single braces.
        string result = string.Format("NodeReference {{JournalId{0}, Sequence{1}}}", journalId, sequence);
        GC.KeepAlive(this);
        return result;
    }
}
[Serializable]
public class Invitation
{
    private Uuid _invitationId;
    private Uuid _inviterId;
    private string _name;
    private long _size;
    private bool _hasThumbnail;
    private NodeType _nodeType;
    private long _invitedAt;
    private NodeReference _rootToBeMounted;
    /// <summary>
    /// The list passed to the constructor is kept and returned as is, so changes any holder makes
    /// to it show up in this Invitation.
    /// </summary>
    private List<Uuid> _mountsToSupersede;
    private Permissions _permissions;
    public Uuid InvitationId
    {
        get
        {
            return this._invitationId;
        }
    }
    public Uuid InviterId
    {
        get
        {
            return this._inviterId;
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
        // MarshalAs U1 marshals the bool as a single byte when it crosses to native code.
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
    public long InvitedAt
    {
        get
        {
            return this._invitedAt;
        }
    }
    public NodeReference RootToBeMounted
    {
        get
        {
            return this._rootToBeMounted;
        }
    }
    public List<Uuid> MountsToSupersede
    {
        get
        {
            return this._mountsToSupersede;
        }
    }
    public Permissions Permissions
    {
        get
        {
            return this._permissions;
        }
    }
    public Invitation(Uuid invitationId, Uuid inviterId, string name, long size, [MarshalAs(UnmanagedType.U1)] bool hasThumbnail, NodeType nodeType, long invitedAt, NodeReference rootToBeMounted, List<Uuid> mountsToSupersede, Permissions permissions)
    {
        this._invitationId = invitationId;
        this._inviterId = inviterId;
        this._name = name;
        this._size = size;
        this._hasThumbnail = hasThumbnail;
        this._nodeType = nodeType;
        this._invitedAt = invitedAt;
        this._rootToBeMounted = rootToBeMounted;
        this._mountsToSupersede = mountsToSupersede;
        this._permissions = permissions;
    }
    public override string ToString()
    {
        // Ten arguments go past the fixed string.Format overloads, so they are passed in an object
        // array. The list field prints as its type name, and a null field prints as empty text.
        string result = string.Format("Invitation {{InvitationId{0}, InviterId{1}, Name{2}, Size{3}, HasThumbnail{4}, NodeType{5}, InvitedAt{6}, RootToBeMounted{7}, MountsToSupersede{8}, Permissions{9}}}", new object[]
        {
            this._invitationId,
            this._inviterId,
            this._name,
            this._size,
            this._hasThumbnail,
            this._nodeType,
            this._invitedAt,
            this._rootToBeMounted,
            this._mountsToSupersede,
            this._permissions
        });
        GC.KeepAlive(this);
        return result;
    }
}
}
