namespace EvriLix.Data.Models
{
    /// <summary>
    /// A release of the application as the release notes show it: its version, title and notes.
    /// </summary>
    public class ReleaseInfo
    {
        public string Version { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
    }
}
