/*
 * Concrete, JSON-serializable ICloudFile. Json.NET fills it through the parameterless constructor
 * and the lower-case JsonProperty names, while the copy constructor turns any other ICloudFile
 * into this type so it can be sent. Path and Extension are JsonIgnore, so neither is written or
 * read; after deserialization Path is null until assigned. Name is stored as given and normalized
 * only when read.
 */
namespace EvriLix.Core.Communication.Models
{
    using Newtonsoft.Json;
    using EvriLix.Core.Extensions;
    using EvriLix.Data.Contracts;
    using EvriLix.Data.Enums;
    using EvriLix.Data.Models.Cloud;
    using EvriLix.SystemBase;

    /// <summary>
    /// Represents a cloud file item.
    /// </summary>
    public class NLCloudFile : ICloudFile
    {
        /// <summary>
        /// Raw name as received; separators are fixed only in the Name getter.
        /// </summary>
        private string _name;

        /// <summary>
        /// Used by Json.NET, which then assigns each mapped property through its setter.
        /// </summary>
        [JsonConstructor]
        public NLCloudFile() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="NLCloudFile"/> class.
        /// </summary>
        public NLCloudFile(ICloudFile cloudFile)
        {
            // Copies every settable member of the source; Name is read through the source's getter
            // and stored as returned.
            AverageSpeed = cloudFile.AverageSpeed;
            Direction = cloudFile.Direction;
            Name = cloudFile.Name;
            Status = cloudFile.Status;
            StatusCode = cloudFile.StatusCode;
            Error = cloudFile.Error;
            Path = cloudFile.Path;
            Type = cloudFile.Type;
            Id = cloudFile.Id;
            IconBase64 = cloudFile.IconBase64;
        }

        /// <inheritdoc />
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        /// <inheritdoc />
        [JsonProperty(PropertyName = "averageSpeed")]
        public int AverageSpeed { get; set; }

        /// <inheritdoc />
        [JsonProperty(PropertyName = "direction")]
        public DirectionEnum Direction { get; set; }

        /// <inheritdoc />
        [JsonProperty(PropertyName = "name")]
        public string Name
        {
            // Conditional access keeps a null name null; otherwise FixPathSeparators runs on each
            // read and the stored value is left unchanged.
            get => _name?.FixPathSeparators();
            set => _name = value;
        }

        /// <inheritdoc />
        [JsonProperty(PropertyName = "status")]
        public FileStatus Status { get; set; }

        /// <inheritdoc />
        [JsonProperty(PropertyName = "statusCode")]
        public SyncStatus StatusCode { get; set; }

        /// <inheritdoc />
        [JsonProperty(PropertyName = "error")]
        public CloudFileError Error { get; set; }

        /// <inheritdoc />
        [JsonProperty(PropertyName = "type")]
        public CloudItemType Type { get; set; }

        /// <inheritdoc />
        [JsonProperty(PropertyName = "icon")]
        public string IconBase64 { get; set; }

        /// <inheritdoc />
        [JsonIgnore]
        public string Extension => IO.GetExtension(Name);

        /// <inheritdoc />
        [JsonIgnore]
        public string Path { get; set; }
    }
}
