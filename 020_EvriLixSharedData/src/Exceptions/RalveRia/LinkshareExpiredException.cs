
namespace EvriLix.Shared.Data.Exceptions.RalveRia;

/// <summary>
/// Linkshare has expired and is no longer accessible.
/// </summary>
public class LinkshareExpiredException(string message)
    : RalveRiaException(message, RalveRiaErrorCode.LinkshareExpired);
