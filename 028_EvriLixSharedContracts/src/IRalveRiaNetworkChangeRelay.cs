namespace EvriLix.Shared.Contracts;

/// <summary>
/// Subscribes to network monitor changes and forwards them to RalveRia.
/// </summary>
public interface IRalveRiaNetworkChangeRelay
{
    /// <summary>
    /// Forwarding begins only after Start is called.
    /// </summary>
    void Start();
}
