/*
 * Message for a close request with two read-only flags: whether to reload from host and whether to
 * ignore processes.
 */
namespace EvriLix.Data.Client.Messages
{
    public class ApplicationCloseRequestedMessage
    {
        public ApplicationCloseRequestedMessage(bool reloadFromHost, bool ignoreProcesses)
        {
            this.ReloadFromHost = reloadFromHost;
            this.IgnoreProcesses = ignoreProcesses;
        }

        public bool ReloadFromHost { get; }

        public bool IgnoreProcesses { get; }
    }
}
