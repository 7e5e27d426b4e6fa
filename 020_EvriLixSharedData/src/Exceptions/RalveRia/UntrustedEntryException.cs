using EvriLix.Shared.Data.Enums.V4;

namespace EvriLix.Shared.Data.Exceptions.RalveRia;

/// <summary>
/// Thrown when a decryption operation fails because of an untrusted node.
/// </summary>
public class UntrustedEntryException(string message)
    : RalveRiaException(message, RalveRiaErrorCode.UntrustedEntry);
