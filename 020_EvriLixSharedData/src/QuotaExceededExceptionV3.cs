using System;

namespace EvriLix.Shared.Data;

/// <summary>
/// Marker exception thrown when a server returns X-EvriLix-Error-Code: 3017.
/// This delegate throws rather than returning false because Windows RenameFile cannot
/// return a distinct error code through the RalveRia return value — the mismatch is lost
/// when [CANCELLED] is prepended. Throwing propagates the typed exception through the
/// NlCall/NlWrap boundary intact, allowing the RalveRia rename path to map it to
/// RalveriaFsResult.QuotaExceededV3 distinctly from a generic cancellation.
/// </summary>
public class QuotaExceededExceptionV3 : Exception
{
    /// <summary>
    /// Carries no message. Its type alone marks the 3017 quota case, and it deliberately does not
    /// derive from RalveRiaException.
    /// </summary>
    public QuotaExceededExceptionV3()
    {
    }
}
