namespace FeatureConfig.Core.Model.Dto
{
    public class ConfigDto
    {
        public string Feature { get; set; }

        /// <summary>
        /// "int", "string" or "bool".
        /// </summary>
        public string Type { get; set; }

        public SettingDto[] Settings { get; set; }
    }
}
