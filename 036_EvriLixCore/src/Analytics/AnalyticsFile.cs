namespace EvriLix.Core.Analytics
{
    /// <summary>
    /// Files always have IsFile set to true.
    /// </summary>
    public class AnalyticsFile : AnalyticsFileStructureItem
    {
        public AnalyticsFile(string path, ulong size) : base(path, size, true)
        {
        }
    }
}
