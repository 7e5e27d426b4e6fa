namespace EvriLix.Data.Tray.Contracts.Chain;

/// <summary>
/// The sign-in chain: Execute is true once every step has passed.
/// </summary>
public interface IChain
{
    bool Execute();
}
