/*
 * Declares one Start call with no arguments or result.
 */
namespace EvriLix.Shared.Contracts;

public interface IUnsyncableFilesNotifier
{
    void Start();
}
