namespace EvriLix.Shared.Contracts.V4;

public interface IRalveRiaNetworkChangeRelay
{
    /// <summary>
    /// Starts forwarding network changes to ralveRia.
    /// </summary>
    void Start();
}
