namespace EvriLix.Shared.Services.IO;

/// <summary>
/// Controls which users a <c>write</c> or <c>write_non_fc</c> deny-ACE applies to.
/// Who a deny rule applies to; if the rule is for Everyone it is labelled Everyone even when the
/// user also matches.
/// </summary>
public enum DenyAudience
{
    /// <summary>
    /// Applies only to the current user, leaving other accounts unaffected.
    /// </summary>
    /// <summary>Deny rule covers the current user's SID.</summary>
    CurrentUser,

    /// <summary>Deny rule covers the Everyone SID.</summary>
    Everyone,
}
