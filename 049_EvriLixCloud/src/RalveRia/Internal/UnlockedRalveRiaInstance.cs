/*
 * Extends the authenticated wrapper with the calls available once an identity has been added:
 * locker create, delete and rename, sync, pin state, thumbnails, local listings, migrations,
 * revert, sharing, soft-delete listing, hard delete and restore. Each method passes its arguments
 * unchanged to the same-named native call through WrapException, so every call handles errors in
 * the same way. As a subclass, it also keeps the token, quota and remote-status calls.
 */
using System;
using System.Collections.Generic;
using ralveria_bridge;
using EvriLix.Cloud.RalveRia.Contracts;

namespace EvriLix.Cloud.RalveRia.Internal
{
    internal class UnlockedRalveRiaInstance : AuthenticatedRalveRiaInstance, IUnlockedRalveRiaInstance
    {
        public UnlockedRalveRiaInstance(RalveriaInterface instance) : base(instance)
        {
        }

        public LockersList LockerList() => WrapException(() => InterfaceInstance.LockerList());

        /// <summary>
        /// The version numbers and the remote flag reach the native call as given; nothing is
        /// checked here.
        /// </summary>
        public LockerCreateRes LockerCreate(string lockerName, int lockerVersion, bool lockerRemote, int cryptoVersion) =>
            WrapException(() => InterfaceInstance.LockerCreate(lockerName, lockerVersion, lockerRemote, cryptoVersion));

        public LockerCreateRes LockerCreateFromProperties(LockerProperties properties) =>
            WrapException(() => InterfaceInstance.LockerCreateFromProperties(properties));

        public ErrorInfo LockerDelete(string lockerUuid) => WrapException(() => InterfaceInstance.LockerDelete(lockerUuid));

        public ErrorInfo LockerRename(string lockerUuid, string newLockerName) =>
            WrapException(() => InterfaceInstance.LockerRename(lockerUuid, newLockerName));

        /// <summary>
        /// Progress reaches the caller only through the listener that is passed in; this wrapper
        /// adds no reporting of its own.
        /// </summary>
        public SyncResult LockerSyncNoLoad(string lockerUuid, string lockerLocalPath, ProgressListener listener) =>
            WrapException(() => InterfaceInstance.LockerSyncNoLoad(lockerUuid, lockerLocalPath, listener));

        /// <summary>
        /// The pin state is applied to the given node ids in one native call.
        /// </summary>
        public SetPinStateResult SetPinState(string lockerUuid, string lockerLocalPath, List<string> nodeIds, MelranexPinState pinState) =>
            WrapException(() => InterfaceInstance.SetPinState(lockerUuid, lockerLocalPath, nodeIds, pinState));

        public ThumbnailInfoList GetThumbnails(List<string> nodeIds, string localLockerPath) =>
            WrapException(() => InterfaceInstance.GetThumbnails(nodeIds, localLockerPath));

        public LockerFileInfoList ListLocalFiles(string localPath, int depth, bool showHidden) =>
            WrapException(() => InterfaceInstance.ListLocalFiles(localPath, depth, showHidden));

        public LockerFileInfo GetFileInfo(string localPath) => WrapException(() => InterfaceInstance.GetFileInfo(localPath));

        /// <summary>
        /// The private key bytes go straight to the native call, and this wrapper keeps no copy of
        /// them.
        /// </summary>
        public LockerCreateRes LockerMigrateV2ToV3(string lockerUuid, byte[] rsaPrivKeyPem) =>
            WrapException(() => InterfaceInstance.LockerMigrateV2ToV3(lockerUuid, rsaPrivKeyPem));

        /// <summary>
        /// Unlike the V2-to-V3 call, this migration also takes local paths and returns a listing of
        /// files instead of a locker create result.
        /// </summary>
        public LockerFileInfoList LockerMigrateV1(string lockerUuid, byte[] rsaPrivKeyPem, string localDestinationPath, string localLockerPath) =>
            WrapException(() => InterfaceInstance.LockerMigrateV1(lockerUuid, rsaPrivKeyPem, localDestinationPath, localLockerPath));

        public ForceRevertResult ForceRevertFiles(string lockerUuid, string lockerLocalPath, List<string> forceRevertFiles) =>
            WrapException(() => InterfaceInstance.ForceRevertFiles(lockerUuid, lockerLocalPath, forceRevertFiles));

        /// <summary>
        /// The expiration date and count limit are passed as given; this wrapper does not convert
        /// the date's Kind or check the limit.
        /// </summary>
        public ShareViaLinkRes ShareFileViaLink(string lockerUuid, string nodeId, DateTime expirationDate, int countLimit) =>
            WrapException(() => InterfaceInstance.ShareFileViaLink(lockerUuid, nodeId, expirationDate, countLimit));

        public TreeMetadataNodeInfoList LockerListSoftDeletedFiles(string lockerUuid, string relativePath, bool recursive) =>
            WrapException(() => InterfaceInstance.LockerListSoftDeletedFiles(lockerUuid, relativePath, recursive));

        /// <summary>
        /// This call takes a progress listener in the same way as LockerSyncNoLoad.
        /// </summary>
        public RestoreNodesRes FixChecksumForLocker(string uuid, ProgressListener progressListener) =>
            WrapException(() => InterfaceInstance.FixChecksumForLocker(uuid, progressListener));

        public HardDeleteRes HardDeleteFiles(string lockerUuid, List<string> nodeIds) =>
            WrapException(() => InterfaceInstance.HardDeleteFiles(lockerUuid, nodeIds));

        /// <summary>
        /// The recursive flag is passed through unchanged, as it is for LockerListSoftDeletedFiles.
        /// </summary>
        public RestoreNodesRes RestoreSoftDeletedFiles(string lockerUuid, List<string> nodeIds, bool recursive) =>
            WrapException(() => InterfaceInstance.RestoreSoftDeletedFiles(lockerUuid, nodeIds, recursive));
    }
}
