namespace EvriLix.AnalyticsUI.Interfaces
{
    /// <summary>
    /// The implementation sends through IAnalyticsService, so the share-stats setting applies.
    /// </summary>
    public interface IFileExplorerAnalyticsService
    {
        /// <summary>
        /// Sends close readonly banner event.
        /// </summary>
        void SendCloseReadonlyBannerEvent();
    }
}
