using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FeatureConfig.Core.Model.Dto
{
    public class SettingDto
    {
        [JsonConverter(typeof(SettingValueConverter))]
        public object Value { get; set; }

        public int Weight { get; set; }

        /// <summary>
        /// Comma lists of enum descriptions, e.g. "win10, win11".
        /// </summary>
        public string? Os { get; set; }

        public string? Architecture { get; set; }

        public string? Channel { get; set; }

        /// <summary>
        /// A version, optionally after one of the operators &gt;, &lt;, &gt;= and &lt;=.
        /// </summary>
        public string? AppVersion { get; set; }

        public JObject? Additional { get; set; }
    }
}
