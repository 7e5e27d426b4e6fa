namespace EvriLix.Core.Communication.Models
{
    using Newtonsoft.Json;
    using EvriLix.Data.Contracts;
    using EvriLix.Data.Models.Cloud;

    /// <summary>
    /// Represents a result of an offload or pin operation.
    /// </summary>
    public class NLCloudOffloadedItem : ICloudOffloaded
    {
        /// <inheritdoc />
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        /// <inheritdoc />
        [JsonProperty(PropertyName = "success")]
        public bool Success { get; set; }

        /// <inheritdoc />
        [JsonProperty(PropertyName = "error")]
        public CloudFileError Error { get; set; }
    }
}
