using FeatureConfig.Core.Exceptions;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

namespace FeatureConfig.Validators
{
    /// <summary>
    /// Checks the JSON's shape before it is deserialized; property names are compared ignoring
    /// case, as the deserializer matches them.
    /// </summary>
    public class JsonStructureValidator
    {
        private static readonly string[] _configMandatoryFields = { "Feature", "Type", "Settings" };
        private static readonly string[] _settingMandatoryFields = { "Value", "Weight" };
        private static readonly string[] _settingOptionalFields = { "Os", "Architecture", "Channel", "AppVersion", "Additional" };

        public void VersionValueIsInt(JProperty version)
        {
            if (version.Value.Type != JTokenType.Integer)
            {
                throw new FeatureConfigException($"Config version [{version.Value}] is not an integer");
            }
        }

        public void ConfigContainsMandatoryFields(JToken config)
        {
            ContainsFields(config, _configMandatoryFields, "Feature config");
        }

        public void SettingContainsMandatoryFields(JToken setting)
        {
            ContainsFields(setting, _settingMandatoryFields, "Setting");
        }

        /// <summary>
        /// Beside the mandatory fields, a setting may hold only the known optional ones.
        /// </summary>
        public void SettingContainsOnlyOptionalFields(JToken setting)
        {
            var unknown = Properties(setting)
                .Select(l => l.Name)
                .Where(l => !_settingMandatoryFields.Concat(_settingOptionalFields).Contains(l, StringComparer.OrdinalIgnoreCase))
                .ToArray();

            if (unknown.Length != 0)
            {
                throw new FeatureConfigException($"Setting contains unknown fields: [{string.Join(",", unknown)}]");
            }
        }

        private static void ContainsFields(JToken token, string[] fields, string what)
        {
            var names = Properties(token).Select(l => l.Name).ToArray();
            var missing = fields.Where(l => !names.Contains(l, StringComparer.OrdinalIgnoreCase)).ToArray();

            if (missing.Length != 0)
            {
                throw new FeatureConfigException($"{what} misses mandatory fields: [{string.Join(",", missing)}]");
            }
        }

        private static JProperty[] Properties(JToken token)
        {
            if (token is not JObject jObject)
            {
                throw new FeatureConfigException($"[{token}] is not an object");
            }

            return jObject.Properties().ToArray();
        }
    }
}
