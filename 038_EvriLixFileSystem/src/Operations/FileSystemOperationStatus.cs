/*
 * Lists operation states: None, Waiting, Discovery and Execution, then three end states.
 */
namespace EvriLix.FileSystem.Operations
{
    public enum FileSystemOperationStatus
    {
        None,
        Waiting,
        Discovery,
        Execution,
        Completed,
        Cancelled,
        Failed,
    }
}
