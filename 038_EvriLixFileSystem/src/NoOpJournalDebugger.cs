/*
 * Journal debugger whose CreateGraph does nothing.
 */
using EvriLix.Shared.Contracts;
namespace EvriLix.FileSystem;
public class NoOpJournalDebugger : IJournalDebugger
{
    public void CreateGraph() { }
}
