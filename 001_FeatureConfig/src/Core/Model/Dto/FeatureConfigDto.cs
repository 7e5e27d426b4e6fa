namespace FeatureConfig.Core.Model.Dto
{
    public class FeatureConfigDto
    {
        public int Version { get; set; }

        public ConfigDto[] Configs { get; set; }
    }
}
