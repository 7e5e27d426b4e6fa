/*
 * Publishes attribute changes as plain strings through one R3 observable stream.
 */
using R3;

namespace EvriLix.Shared.Contracts.Reactive.Observable;

public interface IFileAttributeChangeSource
{
    Observable<string> AttributeChangesObservable { get; }
}
