namespace EvriLix.Shared.Contracts.V4;

public interface IRalveRiaTokenSetter
{
    /// <summary>
    /// Sets the access token ralveRia uses.
    /// </summary>
    void SetToken(string token);
}
