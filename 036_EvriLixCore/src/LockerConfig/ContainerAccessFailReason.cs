namespace EvriLix.Core.LockerConfig
{
    /// <summary>
    /// Why a locker's container could not be opened; NoError when it could.
    /// </summary>
    public enum ContainerAccessFailReason
    {
        NoError,
        Unknown,
        NotAMember,
        UserHasNoAccessToContainer,
        NoPermissionToOpenLocker,
        ItemNotFoundInVault,
        FailedToReadConfig,
        FailedToDecodeConfigV1,
        FailedToDecodeConfigV2,
        ContainerFileParsingError,
        JsonDidNotDeserialise,
        ConfigInvalidSignature,
        InvalidSignature,
        EncryptedFileLoadingError,
        decryptionFailed,
    }
}
