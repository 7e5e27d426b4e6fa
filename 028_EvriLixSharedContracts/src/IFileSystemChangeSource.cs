/*
 * Exposes a stream of file change models, one model per emission.
 */
using EvriLix.Shared.Data;
using R3;

namespace EvriLix.Shared.Contracts;

public interface IFileSystemChangeSource
{
    Observable<FileChangeModel> ChangesObservable { get; }
}
