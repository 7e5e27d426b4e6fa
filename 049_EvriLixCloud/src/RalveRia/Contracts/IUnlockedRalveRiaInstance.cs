/*
 * Contract for the unlocked bridge instance. It inherits the authenticated members and adds locker
 * listing, creation, deletion, renaming, sync, pin state, thumbnails, file listing, migration,
 * revert, sharing and soft-delete handling. Every member is synchronous and returns the bridge's
 * own result type. Lockers are addressed by uuid strings rather than Guids, so callers holding
 * Guids must convert them. String and string are the same type here.
 */
using System;
using System.Collections.Generic;
using ralveria_bridge;

namespace EvriLix.Cloud.RalveRia.Contracts
{
    public interface IUnlockedRalveRiaInstance : IAuthenticatedRalveRiaInstance
    {
        LockersList LockerList();

        /// <summary>
        /// The locker version and crypto version are plain ints, and lockerRemote selects a remote
        /// locker.
        /// </summary>
        LockerCreateRes LockerCreate(string lockerName,
            int           lockerVersion,
            bool           lockerRemote,
            int cryptoVersion);

        LockerCreateRes LockerCreateFromProperties(LockerProperties properties);
        ErrorInfo LockerDelete(String lockerUuid);
        ErrorInfo LockerRename(String lockerUuid,
            String newLockerName);

        /// <summary>
        /// Progress is reported through the supplied ProgressListener while the call runs.
        /// </summary>
        SyncResult LockerSyncNoLoad(String lockerUuid,
            String lockerLocalPath,
            ProgressListener listener);

        /// <summary>
        /// Applies one MelranexPinState to every node id in the list under the given locker path.
        /// </summary>
        SetPinStateResult SetPinState(String lockerUuid,
            String lockerLocalPath,
            List<String> nodeIds,
            MelranexPinState pinState);

        ThumbnailInfoList GetThumbnails(List<string> nodeIds,
            string localLockerPath);

        LockerFileInfoList ListLocalFiles(string localPath,
            int depth,
            bool showHidden);

        LockerFileInfo GetFileInfo(string localPath);

        /// <summary>
        /// Takes the key as a byte array named as PEM. The V2 route returns a LockerCreateRes,
        /// while the V1 route returns a LockerFileInfoList and also needs a destination and a
        /// locker path.
        /// </summary>
        LockerCreateRes LockerMigrateV2ToV3(string lockerUuid,
            byte[] rsaPrivKeyPem);

        LockerFileInfoList LockerMigrateV1(string lockerUuid,
            byte[] rsaPrivKeyPem,
            string localDestinationPath,
            string localLockerPath);

        ForceRevertResult ForceRevertFiles(string lockerUuid,
            string lockerLocalPath,
            List<string> forceRevertFiles);

        /// <summary>
        /// The link is bounded by both an expiration date and a count limit.
        /// </summary>
        ShareViaLinkRes ShareFileViaLink(string lockerUuid,
            string nodeId,
            DateTime expirationDate,
            int countLimit);

        TreeMetadataNodeInfoList LockerListSoftDeletedFiles(string lockerUuid,
            string relativePath,
            bool recursive);

        /// <summary>
        /// Returns RestoreNodesRes, the same type as RestoreSoftDeletedFiles, and reports progress
        /// through a listener.
        /// </summary>
        RestoreNodesRes FixChecksumForLocker(string uuid,
            ProgressListener progressListener);

        HardDeleteRes HardDeleteFiles(string lockerUuid,
            List<string> nodeIds);

        RestoreNodesRes RestoreSoftDeletedFiles(string lockerUuid,
            List<string> nodeIds,
            bool recursive);
    }
}
