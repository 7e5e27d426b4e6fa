/*
 * Value checks on deserialized config DTOs. Each method throws FeatureConfigException on the first
 * problem it finds and otherwise returns nothing. The checks cover: the document version is
 * supported, features exist, names are unique after trimming and not empty, the type is int,
 * string or bool, every config has settings, and each setting value fits the declared type.
 * FeatureConfigValidator.ConfigValuesAreValid runs them in that order.
 */
using FeatureConfig.Core.Exceptions;
using FeatureConfig.Core.Model.Dto;
using System;
using System.Linq;

namespace FeatureConfig.Validators
{
    public class ConfigValuesValidator
    {
        /// <summary>
        /// Type names must match exactly, including case.
        /// </summary>
        private readonly string[] _supportedTypes = new[] { "int", "string", "bool" };
        /// <summary>
        /// Only version 1 is accepted.
        /// </summary>
        private readonly int[] _supportedVersions = new[] { 1 };

        public void ConfigVersionIsSupported(FeatureConfigDto featureConfigDto)
        {
            if (!_supportedVersions.Contains(featureConfigDto.Version))
            {
                throw new FeatureConfigException($"Config version [{featureConfigDto.Version}] is not supported");
            }
        }

        public void FeatureNamesAreUnique(ConfigDto[] configs)
        {
            // Names are trimmed first, so "a" and "a " count as duplicates; comparison stays
            // case-sensitive.
            var featureNames = configs.Select(l => l.Feature.Trim());

            // Every duplicated name is reported at once, e.g. a, b, a, b gives "a,b".
            var featureConfigNamesNotUnique = featureNames
                .GroupBy(l => l)
                .Where(l => l.Count() > 1)
                .Select(l => l.Key).ToArray();

            if (featureConfigNamesNotUnique.Length != 0)
            {
                throw new FeatureConfigException($"Feature config names are duplicated: [{string.Join(",", featureConfigNamesNotUnique)}]");
            }
        }

        public void FeaturesAreProvided(ConfigDto[] configs)
        {
            if (!configs.Any())
            {
                throw new FeatureConfigException("Feature configs not provided");
            }
        }

        public void FeatureNameIsNotEmpty(ConfigDto configDto)
        {
            // A name made only of spaces passes this check.
            if (string.IsNullOrEmpty(configDto.Feature))
            {
                throw new FeatureConfigException($"Features name is null or empty");
            }
        }

        public void OnlySupportedTypes(ConfigDto configsDto)
        {
            if (!_supportedTypes.Contains(configsDto.Type))
            {
                throw new FeatureConfigException($"Feature config's value type not supported");
            }
        }

        public void SettingsAreProvided(SettingDto[] settings)
        {
            if (!settings.Any())
            {
                throw new FeatureConfigException($"Settings are not provided");
            }
        }

        public void SettingValueIsProvided(ConfigDto configDto, SettingDto settingDto)
        {
            switch (configDto.Type)
            {
                case "int":
                    // Newtonsoft stores JSON integers held in an object as Int64, so both boxed
                    // forms are accepted. A fractional number fails both casts and throws below.
                    var valueInt64 = settingDto.Value as Int64?;
                    var valueInt = settingDto.Value as int?;

                    if (valueInt64 == null && valueInt == null)
                    {
                        throw new FeatureConfigException($"[{configDto.Feature}] features value of type [{configDto.Type}] is empty or miss-matches the object [{settingDto.Value}]");
                    }
                    // A lifted comparison with null is false, so a boxed int skips this. For
                    // example, 3000000000 exceeds int.MaxValue and is rejected.
                    if (valueInt64 > int.MaxValue || valueInt64 < int.MinValue)
                    {
                        throw new FeatureConfigException($"[{configDto.Feature}] features value of type [{configDto.Type}] is does not fit into known type's size [{settingDto.Value}]");
                    }
                    break;
                case "bool":
                    var valueBool = settingDto.Value as bool?;
                    if (valueBool == null)
                    {
                        throw new FeatureConfigException($"[{configDto.Feature}] features value of type [{configDto.Type}] is empty or miss-matches the object [{settingDto.Value}]");
                    }
                    break;
                case "string":
                    // Any non-string value becomes null here. An empty or whitespace-only string
                    // is rejected too.
                    var valueStr= settingDto.Value as string;
                    if (string.IsNullOrWhiteSpace(valueStr))
                    {
                        throw new FeatureConfigException($"[{configDto.Feature}] features value of type [{configDto.Type}] is empty or miss-matches the object [{settingDto.Value}]");
                    }
                    break;
                default:
                    // Reached only for types outside the three cases; the caller runs
                    // OnlySupportedTypes before this.
                    throw new FeatureConfigException($"Value type ({configDto.Type}) is unknown");
            }
        }
    }
}
