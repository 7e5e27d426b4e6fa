namespace Melranex.Communication.Ipc.Data.Abstract
{
    /// <summary>
    /// Base of the messages that travel as JSON objects between the processes.
    /// </summary>
    public abstract class JsonMessage
    {
    }
}
