namespace EvriLix.Shell.Messages
{
    public class ApplicationCloseRequestedMessage
    {
        public bool ReloadFromHost { get; }
        public bool IgnoreProcesses { get; }

        /// <summary>
        /// Both default to false (the updater's close requests pass neither); SuccessfulForceUpdateViewModel
        /// sends reloadFromHost true.
        /// </summary>
        public ApplicationCloseRequestedMessage(bool reloadFromHost = false, bool ignoreProcesses = false)
        {
            ReloadFromHost = reloadFromHost;
            IgnoreProcesses = ignoreProcesses;
        }
    }
}
