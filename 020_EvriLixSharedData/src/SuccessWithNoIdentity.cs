namespace EvriLix.Shared.Data;

/// <summary>
/// Result case: authorized, but the user has no key pair yet.
/// </summary>
public struct SuccessWithNoIdentity
{
}
