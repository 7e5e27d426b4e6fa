namespace EvriLix.Data.Enums
{
    /// <summary>
    /// Which way a file moved in a sync: Out and Upload to the cloud, In and Download from it.
    /// </summary>
    public enum DirectionEnum
    {
        Unknown,
        Upload,
        Download,
        Out = Upload,
        Up = Upload,
        In = Download,
        Down = Download
    }
}
