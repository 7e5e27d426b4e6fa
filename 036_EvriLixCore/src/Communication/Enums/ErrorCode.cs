/*
 * Numeric error codes for communication results, each with a DescriptionAttribute holding its
 * message text.
 */
using System.ComponentModel;

namespace EvriLix.Core.Communication.Enums
{
    public enum ErrorCode
    {
        /// <summary>
        /// NoError is 0, so an unset or default ErrorCode reads as success. The leading zeros in
        /// 0000 through 0016 are only how the literals are written: they are the plain ints 0 to
        /// 16.
        /// </summary>
        [Description("Operation completed successfully.")]
        NoError = 0000,
        [Description("Callback method was not provided by the implementing service.")]
        MethodNotImplemented = 0001,
        [Description("An unandled exception has occurred.")]
        UnhandledException = 0002,
        [Description("Unable to create gRPC session.")]
        UnableToCreateSession = 0003,
        [Description("An invalid session token has been provided.")]
        InvalidSession = 0004,
        [Description("No session present.")]
        NoSession = 0005,
        [Description("Failed receiving the response.")]
        ResponsePayloadError = 0006,
        [Description("Unable to encrypt the request.")]
        RequestEncryptionError = 0007,
        [Description("Unable to decrypt the response.")]
        ResponseDecryptionError = 0008,
        [Description("Deserialization failure.")]
        DeserializeFailure = 0009,
        [Description("Request decryption failure.")]
        RequestDecryptionError = 0010,
        [Description("Response encryption failure.")]
        ResponseEncryptionError = 0011,
        [Description("Request payload error.")]
        RequestPayloadError = 0012,
        [Description("Failed to unmount locker.")]
        FailedToUnmount = 0013,
        [Description("Failed to get user's locker guids.")]
        FailedToGetContainerGuids = 0014,
        [Description("Failed to restore locker config.")]
        FailedToRestoreLockerConfig = 0015,
        [Description("Failed to handle deep link.")]
        DeepLinkHandlingError = 0016,

        /// <summary>
        /// UnknownError is -1, apart from the run of specific codes from 0 to 16, so further
        /// specific codes can follow 16 without clashing with it.
        /// </summary>
        [Description("Unknown error code.")]
        UnknownError = -1,
    }
}
