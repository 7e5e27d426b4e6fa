// Stand-in for the bridge's entry class into the native core (ralveria_bridge.RalveriaInterface, compiled from the
// C++/CLI bridge, which is not in this repository): the calls that 049's RalveRia instances and factory make.
// The native sync and crypto engine is not here either (see Module1.cs beside this file), so there is no core to hand
// out: Get answers null, which the callers treat as a core that is not initialized (RalveRiaNotInitializedException),
// and Shutdown has nothing to stop. No instance is ever made, so the instance calls cannot be reached.
using System;
using System.Collections.Generic;

namespace ralveria_bridge
{
    public class RalveriaInterface
    {
        private RalveriaInterface()
        {
        }

        public static RalveriaInterface Get() => null;

        public static void Shutdown()
        {
        }

        private static Exception NoCore() => new PlatformNotSupportedException("The native core is not part of this build.");

        public void CreateAccountSession(string token, BackendEnvironmentType cloudStorageEnvType,
            BackendEnvironmentType vaultsApiEnvType, BackendEnvironmentType webEnvType) => throw NoCore();

        public void AddIdentity(string userUuid, string identityKeyId, byte[] publicKey, byte[] privateKey) => throw NoCore();

        public void AddB2BIdentity(B2bData b2bData) => throw NoCore();

        public ErrorInfo UpdateToken(string token) => throw NoCore();

        public void ResetAccountSession() => throw NoCore();

        public UserQuotas GetUserQuotas() => throw NoCore();

        public LockersRemoteResList AreLockersRemote(List<string> lockerUuid) => throw NoCore();

        public LockersList LockerList() => throw NoCore();

        public LockerCreateRes LockerCreate(string lockerName, int lockerVersion, bool lockerRemote, int cryptoVersion) => throw NoCore();

        public LockerCreateRes LockerCreateFromProperties(LockerProperties properties) => throw NoCore();

        public ErrorInfo LockerDelete(string lockerUuid) => throw NoCore();

        public ErrorInfo LockerRename(string lockerUuid, string newLockerName) => throw NoCore();

        public SyncResult LockerSyncNoLoad(string lockerUuid, string lockerLocalPath, ProgressListener listener) => throw NoCore();

        public SetPinStateResult SetPinState(string lockerUuid, string lockerLocalPath, List<string> nodeIds, MelranexPinState pinState) => throw NoCore();

        public ThumbnailInfoList GetThumbnails(List<string> nodeIds, string localLockerPath) => throw NoCore();

        public LockerFileInfoList ListLocalFiles(string localPath, int depth, bool showHidden) => throw NoCore();

        public LockerFileInfo GetFileInfo(string localPath) => throw NoCore();

        public LockerCreateRes LockerMigrateV2ToV3(string lockerUuid, byte[] rsaPrivKeyPem) => throw NoCore();

        public LockerFileInfoList LockerMigrateV1(string lockerUuid, byte[] rsaPrivKeyPem, string localDestinationPath, string localLockerPath) => throw NoCore();

        public ForceRevertResult ForceRevertFiles(string lockerUuid, string lockerLocalPath, List<string> forceRevertFiles) => throw NoCore();

        public ShareViaLinkRes ShareFileViaLink(string lockerUuid, string nodeId, DateTime expirationDate, int countLimit) => throw NoCore();

        public TreeMetadataNodeInfoList LockerListSoftDeletedFiles(string lockerUuid, string relativePath, bool recursive) => throw NoCore();

        public RestoreNodesRes FixChecksumForLocker(string uuid, ProgressListener progressListener) => throw NoCore();

        public HardDeleteRes HardDeleteFiles(string lockerUuid, List<string> nodeIds) => throw NoCore();

        public RestoreNodesRes RestoreSoftDeletedFiles(string lockerUuid, List<string> nodeIds, bool recursive) => throw NoCore();
    }
}
