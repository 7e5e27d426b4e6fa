/*
 * Creates COM objects, revokes them and writes their registry entries, and adds disposal and the
 * IComRevokeLock members.
 */
namespace EvriLix.Shared.Contracts.COM;

public interface IComRegistrar : IDisposable, IComRevokeLock
{
    void CreateObjects();

    void RevokeObjects();

    void CreateRegistryEntries();
}
