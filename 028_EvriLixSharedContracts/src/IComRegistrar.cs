/*
 * Creates, revokes and registers COM objects; it is disposable and shares the revoke lock.
 */
using System;

namespace EvriLix.Shared.Contracts;

public interface IComRegistrar : IDisposable, IComRevokeLock
{
    void CreateObjects();
    void RevokeObjects();
    void CreateRegistryEntries();
}
