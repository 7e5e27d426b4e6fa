namespace EvriLix.Core.Analytics
{
    /// <summary>
    /// A file gathered for analytics: its path and size. Files always have IsFile set to true.
    /// </summary>
    public class AnalyticsFile : AnalyticsFileStructureItem
    {
        public AnalyticsFile(string path, ulong size) : base(path, size, true)
        {
        }
    }
}
