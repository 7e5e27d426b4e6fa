/*
 * Static entry point that runs the validators over config JSON and throws on the first failed
 * check. ValidateJsonStrict takes a file path: it checks that the file exists, is valid JSON and
 * has no duplication, then runs the main checks and the per-setting checks. ValidateJsonMainParts
 * takes JSON text and runs the structure, null and value checks; FeatureConfigReader.Read calls
 * it. Each step parses or deserializes the text again on its own. The validator instances are
 * static and shared by all calls.
 */
using FeatureConfig.Core.Model.Dto;
using Newtonsoft.Json;
using System.IO;
using System.Linq;

namespace FeatureConfig.Validators
{
    public static class FeatureConfigValidator
    {
        private static readonly JsonValidator _jsonValidator = new();
        private static readonly JsonStructureValidator _jsonStructureValidator = new();
        private static readonly NullValidator _nullValidator = new();
        private static readonly ConfigValuesValidator _configValuesValidator = new();
        private static readonly SettingValidator _settingValidator = new();

        public static void ValidateJsonStrict(string jsonPath)
        {
            JsonIsValid(jsonPath);

            // JsonIsValid reads the file separately, so the file is read twice; both reads need
            // the path to stay valid.
            var json = File.ReadAllText(jsonPath);
            ValidateJsonMainParts(json);
            SettingValuesAreValid(json);
        }

        public static void ValidateJsonMainParts(string json)
        {
            // Order matters: the structure walk works on raw tokens, and the null check must pass
            // before the value checks loop over Configs and Settings.
            JsonStructureIsValid(json);
            DoesNotContainNulls(json);
            ConfigValuesAreValid(json);
        }

        private static void JsonIsValid(string jsonPath)
        {
            _jsonValidator.FileExist(jsonPath);

            var json = File.ReadAllText(jsonPath);
            _jsonValidator.IsValid(json);

            _jsonValidator.NoDuplication(json);
        }

        private static void JsonStructureIsValid(string json)
        {
            var root = Newtonsoft.Json.Linq.JToken.Parse(json);

            // The version is expected as the first property of the root object.
            _jsonStructureValidator.VersionValueIsInt(root.Children<Newtonsoft.Json.Linq.JProperty>().First());

            // root.Last.First is the value of the root's last property, so the configs array must
            // be the last root property. Likewise config.Last.First below expects settings as each
            // config's last property.
            foreach (var config in root.Last.First.Children<Newtonsoft.Json.Linq.JToken>().ToArray())
            {
                _jsonStructureValidator.ConfigContainsMandatoryFields(config);

                foreach (var setting in config.Last.First.Children<Newtonsoft.Json.Linq.JToken>().ToArray())
                {
                    // Each setting is checked for fields outside the optional set before its
                    // mandatory fields are checked.
                    _jsonStructureValidator.SettingContainsOnlyOptionalFields(setting);
                    _jsonStructureValidator.SettingContainsMandatoryFields(setting);
                }
            }
        }

        private static void DoesNotContainNulls(string json)
        {
            // A null document, a null Configs array or any null Settings array stops validation
            // here.
            var configFromJson = JsonConvert.DeserializeObject<FeatureConfigDto>(json);

            _nullValidator.NotNull(configFromJson);
            _nullValidator.NotNull(configFromJson.Configs);
            foreach (var configDto in configFromJson.Configs)
            {
                _nullValidator.NotNull(configDto.Settings);
            }
        }

        private static void ConfigValuesAreValid(string json)
        {
            var configFromJson = JsonConvert.DeserializeObject<FeatureConfigDto>(json);

            // Document-level checks run before per-config ones, so an unsupported version is
            // reported before any feature error.
            _configValuesValidator.ConfigVersionIsSupported(configFromJson);

            _configValuesValidator.FeaturesAreProvided(configFromJson.Configs);
            _configValuesValidator.FeatureNamesAreUnique(configFromJson.Configs);

            foreach (var configDto in configFromJson.Configs)
            {
                _configValuesValidator.FeatureNameIsNotEmpty(configDto);
                _configValuesValidator.OnlySupportedTypes(configDto);

                _configValuesValidator.SettingsAreProvided(configDto.Settings);
                foreach (var settingDto in configDto.Settings)
                {
                    _configValuesValidator.SettingValueIsProvided(configDto, settingDto);
                }
            }
        }

        private static void SettingValuesAreValid(string json)
        {
            var configFromJson = JsonConvert.DeserializeObject<FeatureConfigDto>(json);

            foreach (var configDto in configFromJson.Configs)
            {
                // Runs once per config, before that config's settings are checked one by one.
                _settingValidator.WeightsAreUnique(configDto);

                foreach (var settingDto in configDto.Settings)
                {
                    _settingValidator.ArchitectureIsValid(settingDto);
                    _settingValidator.ChannelIsValid(settingDto);
                    _settingValidator.OsIsValid(settingDto);
                    _settingValidator.VersionIsValid(settingDto);
                    _settingValidator.ValueMatchesType(configDto, settingDto);
                    _settingValidator.AdditionalParametersAreValid(settingDto);
                }
            }

        }
    }
}
