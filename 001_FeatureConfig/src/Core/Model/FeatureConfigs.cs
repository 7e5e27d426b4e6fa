namespace FeatureConfig.Core.Model
{
    public class FeatureConfigs
    {
        public int Version { get; set; }

        public Config[] Configs { get; set; }
    }
}
