/*
 * Kinds of events a file watcher reports, including a buffer overflow.
 */
namespace EvriLix.Shared.Data
{
    public enum FileWatcherEventType
    {
        Created,
        Updated,
        Renamed,
        Deleted,
        BufferOverflow
    }
}
