namespace EvriLix.Data.Models.Cloud
{
    /// <summary>
    /// A locker's contents as the sync core listed them, or the error that stopped the listing.
    /// </summary>
    public class RalveRiaCloudContentsResult : RalveRiaResult
    {
        public RalveRiaFileInfo[] Files { get; set; } = new RalveRiaFileInfo[0];

        public RalveRiaCloudContentsResult() { }

        public RalveRiaCloudContentsResult(RalveRiaResult result)
            : base(result)
        {
            if (result is RalveRiaCloudContentsResult contents)
            {
                Files = contents.Files;
            }
        }
    }

    /// <summary>
    /// The result of a sync run, named after the locker it ran on.
    /// </summary>
    public class RalveRiaSyncResult : RalveRiaCloudContentsResult
    {
        public string AlternativeName { get; set; }

        public RalveRiaSyncResult() { }

        public RalveRiaSyncResult(RalveRiaResult result, string alternativeName = null)
            : base(result)
        {
            AlternativeName = alternativeName;
        }
    }
}
