/*
 * Converts between core library types and the app's shared types. Record conversions are built
 * from smaller ones: ids go through ToGuid or ToUuid, enums through switch mappings, and nested
 * records through their own To methods. A failure in any nested mapping therefore fails the whole
 * record. Node conversions take the journal info, which is used only to choose display names for
 * the two root nodes.
 */
using System;
using System.Linq;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using ralveria;
using ContentHash = EvriLix.Shared.Data.ContentHash;
using DeletedNode = EvriLix.Shared.Data.DeletedNode;
using Node = EvriLix.Shared.Data.Node;
using NodeReference = EvriLix.Shared.Data.NodeReference;
using NodeType = EvriLix.Shared.Data.NodeType;
using ShareLinkCreationResult = EvriLix.Shared.Data.ShareLinkCreationResult;
using ShareLinkInfo = EvriLix.Shared.Data.ShareLinkInfo;
using ShareLinkUnlockResult = EvriLix.Shared.Data.ShareLinkUnlockResult;
using UnlockResult = EvriLix.Shared.Data.UnlockResult;

namespace EvriLix.V4;

/// <summary>
/// Two-way conversions between core types and shared app types. Enum mappings throw
/// ArgumentOutOfRangeException on values they do not know; the one exception is ToErrorCode, which
/// falls back to Unknown.
/// </summary>
internal static class Mapping
{
    /// <summary>
    /// EventReceiverAdapter uses this to turn background errors and failed progress results into
    /// exceptions.
    /// </summary>
    public static RalveRiaException ToRalveRiaException(this Error error) =>
        RalveRiaExceptionFactory.CreateException(error);

    /// <summary>
    /// The image bytes are passed through unchanged. Only the node reference is converted, which
    /// turns its journal id into a Guid.
    /// </summary>
    public static RalveRiaThumbnail ToRalveRiaThumbnail(this Thumbnail thumbnail) =>
        new()
        {
            ImageBytes = thumbnail.Data,
            NodeReference = thumbnail.Node.ToNodeReference(),
        };

    /// <summary>
    /// Any core error code not listed here becomes Unknown instead of throwing, so an unfamiliar
    /// error still arrives as an exception.
    /// </summary>
    public static RalveRiaErrorCode ToErrorCode(this ErrorCode errorCode) =>
        errorCode switch
        {
            ErrorCode.InternalError => RalveRiaErrorCode.InternalError,
            ErrorCode.PlatformError => RalveRiaErrorCode.PlatformError,
            ErrorCode.ConstraintViolation => RalveRiaErrorCode.ConstraintViolation,
            ErrorCode.OperationCancelled => RalveRiaErrorCode.OperationCancelled,
            ErrorCode.NotImplemented => RalveRiaErrorCode.NotImplemented,
            ErrorCode.ConnectionFailure => RalveRiaErrorCode.ConnectionFailure,
            ErrorCode.Timeout => RalveRiaErrorCode.Timeout,
            ErrorCode.QuotaExceeded => RalveRiaErrorCode.QuotaExceeded,
            ErrorCode.Unauthorized => RalveRiaErrorCode.Unauthorized,
            ErrorCode.DataReaderSizeExceeded => RalveRiaErrorCode.DataReaderSizeExceeded,
            ErrorCode.NameConflict => RalveRiaErrorCode.NameConflict,
            ErrorCode.MissingPermissions => RalveRiaErrorCode.MissingPermissions,
            ErrorCode.ActionOverwritten => RalveRiaErrorCode.ActionOverwritten,
            ErrorCode.UnsynchronizedLocalState => RalveRiaErrorCode.UnsynchronizedLocalState,
            ErrorCode.UntrustedEntry => RalveRiaErrorCode.UntrustedEntry,
            ErrorCode.JournalBusy => RalveRiaErrorCode.JournalBusy,
            ErrorCode.NodeChanged => RalveRiaErrorCode.NodeChanged,
            ErrorCode.UnreachableAncestor => RalveRiaErrorCode.UnreachableAncestor,
            ErrorCode.ServiceTemporarilyUnavailable => RalveRiaErrorCode.ServiceTemporarilyUnavailable,
            ErrorCode.ClockSkew => RalveRiaErrorCode.ClockSkew,
            ErrorCode.MissingThumbnail => RalveRiaErrorCode.MissingThumbnail,
            ErrorCode.ChecksumMismatch => RalveRiaErrorCode.ChecksumMismatch,
            ErrorCode.InvalidDownloadTag => RalveRiaErrorCode.InvalidDownloadTag,
            ErrorCode.LostJournalAccess => RalveRiaErrorCode.LostJournalAccess,
            ErrorCode.DeviceRegistrationNeeded => RalveRiaErrorCode.DeviceRegistrationNeeded,
            ErrorCode.ShareLinkExpired => RalveRiaErrorCode.ShareLinkExpired,
            ErrorCode.DropLinkExpired => RalveRiaErrorCode.DropLinkExpired,
            ErrorCode.UploadRetryNeeded => RalveRiaErrorCode.UploadRetryNeeded,
            ErrorCode.ThumbnailUpdateNotSupported => RalveRiaErrorCode.ThumbnailUpdateNotSupported,
            _ => RalveRiaErrorCode.Unknown,
        };

    /// <summary>
    /// Low fills bytes 0 to 7 and High fills bytes 8 to 15, each in the machine's byte order, and
    /// the Guid then reads the 16 bytes in big-endian order. Example on a little-endian machine:
    /// Low 1 and High 0 give bytes 01 00 … 00, which is the Guid
    /// 01000000-0000-0000-0000-000000000000. ToUuid reverses this with the same BitConverter order,
    /// so a round trip returns the same value on any machine.
    /// </summary>
    public static Guid ToGuid(this Uuid uuid)
    {
        var bytes = new byte[16];
        BitConverter.GetBytes(uuid.Low).CopyTo(bytes, 0);
        BitConverter.GetBytes(uuid.High).CopyTo(bytes, 8);

        return new Guid(bytes, bigEndian: true);
    }

    public static Uuid ToUuid(this Guid guid)
    {
        // Reading with the same big-endian layout puts the first eight bytes back into Low and the
        // last eight into High. The range slices copy those halves into separate arrays.
        var bytes = guid.ToByteArray(bigEndian: true);
        var low = BitConverter.ToInt64(bytes[..8]);
        var high = BitConverter.ToInt64(bytes[8..]);
        return new Uuid(low, high);
    }

    /// <summary>
    /// Only Folder and File are mapped, and any other value throws. The reverse mapping below
    /// covers the same two cases.
    /// </summary>
    public static ralveria.NodeType ToNlNodeType(this NodeType nodeType) =>
        nodeType switch
        {
            NodeType.Folder => ralveria.NodeType.Folder,
            NodeType.File => ralveria.NodeType.File,
            _ => throw new ArgumentOutOfRangeException(nameof(nodeType), nodeType, message: null),
        };

    public static NodeType ToNodeType(this ralveria.NodeType nodeType) =>
        nodeType switch
        {
            ralveria.NodeType.Folder => NodeType.Folder,
            ralveria.NodeType.File => NodeType.File,
            _ => throw new ArgumentOutOfRangeException(nameof(nodeType), nodeType, message: null),
        };

    /// <summary>
    /// The levels are shifted on purpose: core Trace maps to Debug and core Fatal maps to Error.
    /// Any level not listed maps to Critical.
    /// </summary>
    public static Microsoft.Extensions.Logging.LogLevel ToLogLevel(this LoggerLevel loggerLevel) =>
        loggerLevel switch
        {
            LoggerLevel.Trace => Microsoft.Extensions.Logging.LogLevel.Debug,
            LoggerLevel.Info => Microsoft.Extensions.Logging.LogLevel.Information,
            LoggerLevel.Warning => Microsoft.Extensions.Logging.LogLevel.Warning,
            LoggerLevel.Fatal => Microsoft.Extensions.Logging.LogLevel.Error,
            _ => Microsoft.Extensions.Logging.LogLevel.Critical,
        };

    /// <summary>
    /// The writer's constructor throws ArgumentException when the stream cannot be written to.
    /// </summary>
    public static DataWriter ToDataWriter(this System.IO.Stream stream)
    {
        return new RalveRiaDataWriter(stream);
    }

    /// <summary>
    /// The sequence is copied unchanged; only the journal id changes form, here from Uuid to Guid.
    /// </summary>
    public static NodeReference ToNodeReference(this ralveria.NodeReference nodeReference) =>
        new(nodeReference.JournalId.ToGuid(), nodeReference.Sequence);

    /// <summary>
    /// Inverse of ToNodeReference, so converting a reference there and back returns the same
    /// journal id and sequence.
    /// </summary>
    public static ralveria.NodeReference ToNlNodeReference(this NodeReference nodeReference) =>
        new(nodeReference.JournalId.ToUuid(), nodeReference.Sequence);

    /// <summary>
    /// ModTime is read as milliseconds since the Unix epoch, so 1500 becomes 1.5 seconds after it.
    /// A LocalNodeInfo buffer that is null or empty becomes null; only a non-empty buffer is
    /// parsed. MountedRoot stays null when the core node has none.
    /// </summary>
    public static Node ToNode(this ralveria.Node node, IRalveRiaJournalInfo journalInfo) => new()
    {
        Reference = node.Reference.ToNodeReference(),
        NodeId = node.NodeId.ToGuid(),
        Name = GetNodeName(node.NodeId, node.Reference, node.Name, journalInfo),
        Size = node.Size,
        HasThumbnail = node.HasThumbnail,
        NodeType = node.NodeType.ToNodeType(),
        ModTime = DateTimeOffset.FromUnixTimeMilliseconds(node.ModTime),
        LocalNodeInfo = (node.LocalNodeInfo != null && node.LocalNodeInfo.Length > 0) ?
                EvriLix.Shared.Data.LocalNodeInfo.FromBuffer(node.LocalNodeInfo) : null,
        MountedRoot = node.MountedRoot?.ToNodeReference(),
    };

    /// <summary>
    /// The body is the same as the ralveria.Node overload, so a change to one should be made to the
    /// other.
    /// </summary>
    public static Node ToNode(this ralveria.SlimNode node, IRalveRiaJournalInfo journalInfo) => new()
    {
        Reference = node.Reference.ToNodeReference(),
        NodeId = node.NodeId.ToGuid(),
        Name = GetNodeName(node.NodeId, node.Reference, node.Name, journalInfo),
        Size = node.Size,
        HasThumbnail = node.HasThumbnail,
        NodeType = node.NodeType.ToNodeType(),
        ModTime = DateTimeOffset.FromUnixTimeMilliseconds(node.ModTime),
        LocalNodeInfo = (node.LocalNodeInfo != null && node.LocalNodeInfo.Length > 0) ?
                EvriLix.Shared.Data.LocalNodeInfo.FromBuffer(node.LocalNodeInfo) : null,
        MountedRoot = node.MountedRoot?.ToNodeReference(),
    };

    /// <summary>
    /// A fixed name is returned only when the node id and its reference's journal id both equal the
    /// same root journal id. A node whose id matches the root but whose reference is in another
    /// journal keeps its own name.
    /// </summary>
    private static string GetNodeName(Uuid nodeId, ralveria.NodeReference reference, string name, IRalveRiaJournalInfo journalInfo)
    {
        if (nodeId.ToGuid() == journalInfo.RootJournalId && reference.JournalId.ToGuid() == journalInfo.RootJournalId)
        {
            return "My Files";
        }
        else if (nodeId.ToGuid() == journalInfo.SharedRootJournalId && reference.JournalId.ToGuid() == journalInfo.SharedRootJournalId)
        {
            return "Shared with me (Coming soon)";
        }
        else
        {
            return name;
        }
    }

    /// <summary>
    /// The message is the only thing kept; the exception type is lost, and the result always uses
    /// ErrorCode.InternalError.
    /// </summary>
    public static ralveria.Error ToError(this Exception exception) =>
        new(exception.Message, ErrorCode.InternalError);

    public static ralveria.DeletionType ToNlDeletionType(this Shared.Data.DeletionType deletionType) =>
        deletionType switch
        {
            Shared.Data.DeletionType.Soft => ralveria.DeletionType.Soft,
            Shared.Data.DeletionType.Hard => ralveria.DeletionType.Hard,
            _ => throw new ArgumentOutOfRangeException(nameof(deletionType), deletionType, message: null),
        };

    public static Shared.Data.DeletionType ToDeletionType(this ralveria.DeletionType deletionType) =>
        deletionType switch
        {
            ralveria.DeletionType.Soft => Shared.Data.DeletionType.Soft,
            ralveria.DeletionType.Hard => Shared.Data.DeletionType.Hard,
            _ => throw new ArgumentOutOfRangeException(nameof(deletionType), deletionType, message: null),
        };

    /// <summary>
    /// DeletionType is always set to Soft because the source is a soft-deleted node. DeletedAt is
    /// copied as it is, with no time conversion.
    /// </summary>
    public static DeletedNode ToDeletedNode(this ralveria.SoftDeletedNode deletedNode, IRalveRiaJournalInfo journalInfo) =>
        new()
        {
            DeletedAt = deletedNode.DeletedAt,
            DeletionType = Shared.Data.DeletionType.Soft,
            Node = deletedNode.Node.ToNode(journalInfo),
        };

    /// <summary>
    /// Both the journal id and the parent id are converted to Uuid. The name is passed between
    /// them, in the order the core constructor expects.
    /// </summary>
    public static ralveria.NodeDestination ToNlNodeDestination(this Shared.Data.NodeDestination nodeDestination) =>
        new(nodeDestination.JournalId.ToUuid(), nodeDestination.Name, nodeDestination.ParentId.ToUuid());

    /// <summary>
    /// Limit is not read from the core quota but derived as Available + Used. Example: Available
    /// 300 and Used 100 give Limit 400 and UsedFraction 100 / 400 = 0.25. The cast makes the
    /// division floating-point.
    /// </summary>
    public static UserQuota ToUserQuota(this Quota quota) => new()
    {
        Available = quota.Available,
        Limit = quota.Available + quota.Used,
        Used = quota.Used,
        UsedFraction = (double)quota.Used / (quota.Available + quota.Used),
    };

    /// <summary>
    /// Both root journal ids are converted. These are the ids GetNodeName compares against through
    /// the journal info.
    /// </summary>
    public static UnlockResult ToUnlockResult(this ralveria.UnlockResult unlockResult) =>
        new()
        {
            UserRootJournalId = unlockResult.UserRootJournalId.ToGuid(),
            SharedRootJournalId = unlockResult.SharedRootJournalId.ToGuid(),
        };

    /// <summary>
    /// Only Sha1 and Blake2b256 are mapped. Any other hash type throws, and ToContentHash throws
    /// with it.
    /// </summary>
    public static Shared.Data.HashType ToHashType(this ralveria.HashType hashType) =>
        hashType switch
        {
            ralveria.HashType.Sha1 => Shared.Data.HashType.Sha1,
            ralveria.HashType.Blake2b256 => Shared.Data.HashType.Blake2b256,
            _ => throw new ArgumentOutOfRangeException(nameof(hashType), hashType, message: null),
        };

    /// <summary>
    /// The hash value is copied as it is; only its type is translated.
    /// </summary>
    public static ContentHash ToContentHash(this ralveria.ContentHash contentHash) =>
        new()
        {
            HashType = contentHash.Type.ToHashType(),
            Value = contentHash.Value,
        };

    /// <summary>
    /// Only None and KeepBoth are mapped, and any other strategy throws.
    /// </summary>
    public static ralveria.ConflictResolutionStrategy ToNlConflictResolutionStrategy(
        this Shared.Data.ConflictResolutionStrategy conflictResolutionStrategy) =>
        conflictResolutionStrategy switch
        {
            Shared.Data.ConflictResolutionStrategy.None => ralveria.ConflictResolutionStrategy.None,
            Shared.Data.ConflictResolutionStrategy.KeepBoth => ralveria.ConflictResolutionStrategy.KeepBoth,
            _ => throw new ArgumentOutOfRangeException(nameof(conflictResolutionStrategy), conflictResolutionStrategy, message: null),
        };

    /// <summary>
    /// MountsToSupersede is converted right away into a new list of Guids. InvitedAt is copied
    /// without conversion, unlike the millisecond fields elsewhere. An unknown node type or
    /// permission throws and fails the whole invitation.
    /// </summary>
    public static Shared.Data.Invitation ToInvitation(this ralveria.Invitation invitation) => new()
    {
        InvitationId = invitation.InvitationId.ToGuid(),
        InviterId = invitation.InviterId.ToGuid(),
        Name = invitation.Name,
        Size = invitation.Size,
        HasThumbnail = invitation.HasThumbnail,
        NodeType = invitation.NodeType.ToNodeType(),
        InvitedAt = invitation.InvitedAt,
        RootToBeMounted = invitation.RootToBeMounted.ToNodeReference(),
        Permissions = invitation.Permissions.ToPermissions(),
        MountsToSupersede = invitation.MountsToSupersede.Select(m => m.ToGuid()).ToList(),
    };

    /// <summary>
    /// An unknown permission or access type throws rather than producing a partial user.
    /// </summary>
    public static JournalUser ToUser(this ralveria.User user) => new()
    {
        IdentityId = user.IdentityId.ToGuid(),
        Permissions = user.Permissions.ToPermissions(),
        AccessType = user.AccessType.ToAccessType(),
    };

    /// <summary>
    /// Mirrors ToNlPermissions value for value across the same five levels, so a level added on one
    /// side needs adding on the other.
    /// </summary>
    public static Shared.Data.Permissions ToPermissions(this ralveria.Permissions permissions) =>
        permissions switch
        {
            ralveria.Permissions.None => Shared.Data.Permissions.None,
            ralveria.Permissions.Owner => Shared.Data.Permissions.Owner,
            ralveria.Permissions.Editor => Shared.Data.Permissions.Editor,
            ralveria.Permissions.Viewer => Shared.Data.Permissions.Viewer,
            ralveria.Permissions.Dropper => Shared.Data.Permissions.Dropper,
            _ => throw new ArgumentOutOfRangeException(nameof(permissions), permissions, message: null),
        };

    /// <summary>
    /// All four access types map one to one; any other value throws.
    /// </summary>
    public static Shared.Data.AccessType ToAccessType(this ralveria.AccessType accessType) =>
        accessType switch
        {
            ralveria.AccessType.User => Shared.Data.AccessType.User,
            ralveria.AccessType.RootShareLink => Shared.Data.AccessType.RootShareLink,
            ralveria.AccessType.ShareLink => Shared.Data.AccessType.ShareLink,
            ralveria.AccessType.DropLink => Shared.Data.AccessType.DropLink,
            _ => throw new ArgumentOutOfRangeException(nameof(accessType), accessType, message: null),
        };

    public static ralveria.Permissions ToNlPermissions(this Shared.Data.Permissions permissions) =>
        permissions switch
        {
            Shared.Data.Permissions.None => ralveria.Permissions.None,
            Shared.Data.Permissions.Owner => ralveria.Permissions.Owner,
            Shared.Data.Permissions.Editor => ralveria.Permissions.Editor,
            Shared.Data.Permissions.Viewer => ralveria.Permissions.Viewer,
            Shared.Data.Permissions.Dropper => ralveria.Permissions.Dropper,
            _ => throw new ArgumentOutOfRangeException(nameof(permissions), permissions, message: null),
        };

    /// <summary>
    /// The link secret is passed through unchanged; only the id is turned into a Guid.
    /// </summary>
    public static ShareLinkCreationResult ToShareLinkCreationResult(
        this ralveria.ShareLinkCreationResult shareLinkCreationResult) =>
        new()
        {
            LinkSecret = shareLinkCreationResult.LinkSecret,
            ShareLinkId = shareLinkCreationResult.ShareLinkId.ToGuid(),
        };

    /// <summary>
    /// ExpirationDate is read as milliseconds since the Unix epoch, the same way as node ModTime.
    /// </summary>
    public static ShareLinkInfo ToShareLinkInfo(this ralveria.ShareLinkInfo shareLinkInfo) =>
        new()
        {
            LinkSecret = shareLinkInfo.LinkSecret,
            ExpirationDate = DateTimeOffset.FromUnixTimeMilliseconds(shareLinkInfo.ExpirationDate),
            SecureCode = shareLinkInfo.SecureCode,
        };

    /// <summary>
    /// Only Secret and SecretAndPassword are mapped, and any other protection throws.
    /// </summary>
    public static Shared.Data.Protection ToProtection(this ralveria.Protection protection) =>
        protection switch
        {
            ralveria.Protection.Secret => Shared.Data.Protection.Secret,
            ralveria.Protection.SecretAndPassword => Shared.Data.Protection.SecretAndPassword,
            _ => throw new ArgumentOutOfRangeException(nameof(protection), protection, message: null),
        };

    public static ShareLinkUnlockResult ToShareLinkUnlockResult(this ralveria.ShareLinkUnlockResult shareLinkUnlockResult) =>
        new()
        {
            JournalId = shareLinkUnlockResult.JournalId.ToGuid(),
        };

    /// <summary>
    /// All seven core migration states map to the shared state of the same name, and any other
    /// value throws.
    /// </summary>
    public static Shared.Data.MigrationState ToMigrationState(this ralveria.MigrationState migrationState) =>
        migrationState switch
        {
            ralveria.MigrationState.Unqualified => Shared.Data.MigrationState.Unqualified,
            ralveria.MigrationState.Qualified => Shared.Data.MigrationState.Qualified,
            ralveria.MigrationState.Migrated => Shared.Data.MigrationState.Migrated,
            ralveria.MigrationState.Skipped => Shared.Data.MigrationState.Skipped,
            ralveria.MigrationState.RetryNeeded => Shared.Data.MigrationState.RetryNeeded,
            ralveria.MigrationState.VersionTooLowBeforeMigration => Shared.Data.MigrationState.VersionTooLowBeforeMigration,
            ralveria.MigrationState.VersionTooLowAfterMigration => Shared.Data.MigrationState.VersionTooLowAfterMigration,
            _ => throw new ArgumentOutOfRangeException(nameof(migrationState), migrationState, message: null),
        };
}
