namespace Melranex.Communication.Ipc.Annotations.Utilities.PipesWatcher
{
    public enum PipeChangeType
    {
        Created,
        Closed,
    }
}
