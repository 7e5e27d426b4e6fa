using System;

namespace EvriLix.Shared.Data;

/// <summary>
/// Thrown when the held-delete consent dialog is reached. Pairs with <c>HeldForConsentException</c>
/// to give raygun a deterministic fingerprint per user action and a diagnostic breadcrumb
/// (process uptime + unlock-to-prompt + held count).
/// </summary>
public class DeleteConsentShownException : Exception
{
    /// <summary>
    /// The message carries only counts and whole seconds, with no paths, so grouping stays stable.
    /// Fractional seconds are truncated, so 4.9s becomes 4.
    /// </summary>
    public DeleteConsentShownException(int heldCount, int nodeCount, TimeSpan processUptime, TimeSpan timeSinceUnlock)
        : base($"Delete consent dialog shown for {heldCount} held delete(s) ({nodeCount} node(s)). " +
               $"Process uptime: {(int)processUptime.TotalSeconds}s. " +
               $"Time since unlock: {(int)timeSinceUnlock.TotalSeconds}s.")
    {
        // The same values are duplicated into Data so they can be read without parsing the
        // message.
        Data["HeldCount"] = heldCount;
        Data["NodeCount"] = nodeCount;
        Data["ProcessUptimeSeconds"] = (int)processUptime.TotalSeconds;
        Data["TimeSinceUnlockSeconds"] = (int)timeSinceUnlock.TotalSeconds;
    }
}
