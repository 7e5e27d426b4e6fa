namespace FeatureConfig.Core.Model
{
    /// <summary>
    /// A config's JSON text as last synchronized, with the hash it had then.
    /// </summary>
    public class CachedJson
    {
        public string Json { get; set; }

        public string Hash { get; set; }
    }
}
