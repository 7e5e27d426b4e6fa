namespace EvriLix.Shared.Data
{
    public enum DownloadJobStatus
    {
        /// <summary>
        /// None is 0, the default.
        /// </summary>
        None,
        ReceivedDownloadUrl,
    }
}
