namespace EvriLix.Shared.Contracts;

/// <summary>
/// Sets an access token in RalveRia client.
/// </summary>
public interface IRalveRiaTokenSetter
{
    /// <summary>
    /// Replaces the token that RalveRia uses.
    /// </summary>
    void SetToken(string token);
}
