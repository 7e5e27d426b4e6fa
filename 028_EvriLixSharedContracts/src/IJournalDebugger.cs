/*
 * Declares a single synchronous graph creation call.
 */
namespace EvriLix.Shared.Contracts;

public interface IJournalDebugger
{
    void CreateGraph();
}
