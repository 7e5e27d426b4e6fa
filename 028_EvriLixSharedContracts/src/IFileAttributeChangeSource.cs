/*
 * Publishes file attribute changes as an observable stream of strings.
 */
using R3;

namespace EvriLix.Shared.Contracts;

public interface IFileAttributeChangeSource
{
    Observable<string> AttributeChangesObservable { get; }
}
