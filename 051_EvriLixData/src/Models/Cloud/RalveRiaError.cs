using EvriLix.Data.Enums;

namespace EvriLix.Data.Models.Cloud
{
    /// <summary>
    /// An error that the sync core reported: its category, its numeric code and the message for it.
    /// </summary>
    public class RalveRiaError
    {
        public RalveRiaErrorCategory Category { get; set; }
        public int Code { get; set; }
        public string Details { get; set; }
    }
}
