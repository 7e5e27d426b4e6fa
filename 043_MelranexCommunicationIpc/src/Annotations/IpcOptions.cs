namespace Melranex.Communication.Ipc.Annotations
{
    /// <summary>
    /// The process's IPC settings: PipesPattern narrows the named pipes that ChannelUtilities looks through
    /// for a channel ("*": all of them).
    /// </summary>
    public class IpcOptions
    {
        public static IpcOptions Instance { get; } = new IpcOptions();

        public string PipesPattern { get; set; } = "*";
    }
}
