/*
 * Declares a debug hook that builds a graph from journal data.
 */
namespace EvriLix.Shared.Contracts.FileSystem;

public interface IJournalDebugger
{
    void CreateGraph();
}
