namespace FeatureConfig.Core.Model
{
    public class Config
    {
        public string Feature { get; set; }

        public string Type { get; set; }

        public Setting[] Settings { get; set; }
    }
}
