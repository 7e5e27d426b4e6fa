namespace EvriLix.Shell.Messages
{
    public class ApplicationCloseRequestedMessage
    {
        public bool ReloadFromHost { get; }
        public bool IgnoreProcesses { get; }

        /// <summary>
        /// IgnoreProcesses defaults to false; SuccessfulForceUpdateViewModel sends reloadFromHost
        /// true.
        /// </summary>
        public ApplicationCloseRequestedMessage(bool reloadFromHost, bool ignoreProcesses = false)
        {
            ReloadFromHost = reloadFromHost;
            IgnoreProcesses = ignoreProcesses;
        }
    }
}
