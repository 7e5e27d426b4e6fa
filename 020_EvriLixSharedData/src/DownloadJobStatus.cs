namespace EvriLix.Shared.Data
{
    public enum DownloadJobStatus
    {
        /// <summary>
        /// None is 0, the default.
        /// </summary>
        None,
        ReceivedDownloadUrl,

        // The stages of a download job (010_EvriLixJobsModule's DownloadJob).
        WaitingForDownloadPermission,
        WaitingForDownloadFromServer,
    }
}
