namespace EvriLix.Shared.Services.IO;

/// <summary>
/// Controls which users a <c>write</c> or <c>write_non_fc</c> deny-ACE applies to.
/// </summary>
public enum DenyAudience
{
    /// <summary>
    /// Applies only to the current user, leaving other accounts unaffected.
    /// </summary>
    CurrentUser,

    Everyone,
}
