namespace EvriLix.Shared.Services.IO;

/// <summary>
/// Who a deny rule applies to; if the rule is for Everyone it is labelled Everyone even when the
/// user also matches.
/// </summary>
public enum DenyAudience
{
    /// <summary>Deny rule covers the current user's SID.</summary>
    CurrentUser,

    /// <summary>Deny rule covers the Everyone SID.</summary>
    Everyone,
}
