namespace EvriLix.Shared.Data;

/// <summary>
/// Result case: the backend refused the user's session.
/// </summary>
public struct Unauthorized
{
}
