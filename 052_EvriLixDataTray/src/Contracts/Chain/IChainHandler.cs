namespace EvriLix.Data.Tray.Contracts.Chain;

/// <summary>
/// One step of the sign-in chain: the chain runs the steps by ascending OrderNo, and a step that returns
/// false from Handle stops it.
/// </summary>
public interface IChainHandler
{
    int OrderNo { get; }

    bool Handle();
}
