using Newtonsoft.Json;

namespace EvriLix.Data.Models
{
    /// <summary>
    /// A key and its value in the user's key-value storage of the API (v1/storage/kv), as the
    /// settings and cloud-keys services read and write them.
    /// </summary>
    public class StorageValue
    {
        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }

        public StorageValue() { }

        /// <summary>
        /// A copy of another value, which the caller can change without touching the original.
        /// </summary>
        public StorageValue(StorageValue other)
        {
            Key = other.Key;
            Value = other.Value;
        }
    }
}
