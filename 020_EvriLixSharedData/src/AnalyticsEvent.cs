namespace EvriLix.Shared.Data
{
    /// <summary>
    /// Implicit numbering from 0; inserting a member shifts every later value.
    /// </summary>
    public enum AnalyticsEvent
    {
        AppOpen,
        ScreenView,
        FileUploadStart,
        FileUploadComplete,
        FileUploadFail,
        FileDownloadStart,
        FileDownloadComplete,
        FileDownloadFail,
        CloudPasswordCreate,
        UnlockSuccessful,

        // The same event under the name that other versions' callers read.
        View = ScreenView,

        // Sent once the main window first shows for a registered device (EvriLix.App's MainWindowService).
        DeviceRegistration,

        // Transfers that the user cancelled, and the transfer events under the names that the jobs' analytics
        // (EvriLix.JobsModule's JobsAnalyticsService) read.
        downloadFilesCancelled,
        uploadFilesCancelled,
        downloadFilesCompleted = FileDownloadComplete,
        downloadFilesFailed = FileDownloadFail,
        uploadFilesCompleted = FileUploadComplete,
        uploadFilesFailed = FileUploadFail
    }
}
