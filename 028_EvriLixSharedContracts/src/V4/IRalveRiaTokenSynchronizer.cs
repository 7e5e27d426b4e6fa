namespace EvriLix.Shared.Contracts.V4;

public interface IRalveRiaTokenSynchronizer
{
    /// <summary>
    /// Starts keeping the ralveRia token in sync.
    /// </summary>
    void Start();
}
