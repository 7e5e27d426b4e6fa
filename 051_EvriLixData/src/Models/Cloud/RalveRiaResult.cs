namespace EvriLix.Data.Models.Cloud
{
    /// <summary>
    /// The outcome of a call into the sync core: a new result is a success; a failed one carries the error.
    /// </summary>
    public class RalveRiaResult
    {
        public bool Success { get; set; } = true;
        public RalveRiaError Error { get; set; }

        public RalveRiaResult() { }

        public RalveRiaResult(RalveRiaResult result)
        {
            Success = result.Success;
            Error = result.Error;
        }
    }
}
