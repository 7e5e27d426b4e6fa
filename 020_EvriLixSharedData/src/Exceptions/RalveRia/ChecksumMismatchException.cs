using EvriLix.Shared.Data.Enums.V4;

namespace EvriLix.Shared.Data.Exceptions.RalveRia;

/// <summary>
/// A checksum mismatch occurred while calculating.
/// </summary>
public class ChecksumMismatchException(string message)
    : RalveRiaException(message, RalveRiaErrorCode.ChecksumMismatch);
