namespace Melranex.Communication.UpdateService.Data.Enums
{
    /// <summary>
    /// What the product tells the update service to do with an update it found.
    /// </summary>
    public enum DownloadAction
    {
        Download,
        Cancel,
    }
}
