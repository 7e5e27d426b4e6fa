using FeatureConfig.Core.Enums;
using FeatureConfig.Core.Exceptions;
using FeatureConfig.Core.Helpers;
using FeatureConfig.Core.Model.Dto;
using System.Linq;

namespace FeatureConfig.Validators
{
    /// <summary>
    /// The strict checks: what the reader would otherwise skip or fail on later.
    /// </summary>
    public class SettingValidator
    {
        /// <summary>
        /// Settings are tried by weight, so two of one weight would leave the order to chance.
        /// </summary>
        public void WeightsAreUnique(ConfigDto configDto)
        {
            var duplicated = configDto.Settings
                .GroupBy(l => l.Weight)
                .Where(l => l.Count() > 1)
                .Select(l => l.Key).ToArray();

            if (duplicated.Length != 0)
            {
                throw new FeatureConfigException($"[{configDto.Feature}] settings' weights are duplicated: [{string.Join(",", duplicated)}]");
            }
        }

        public void ArchitectureIsValid(SettingDto settingDto)
        {
            AllNamesAreKnown<ArchitectureType>(settingDto.Architecture);
        }

        public void ChannelIsValid(SettingDto settingDto)
        {
            AllNamesAreKnown<ChannelType>(settingDto.Channel);
        }

        public void OsIsValid(SettingDto settingDto)
        {
            AllNamesAreKnown<PlatformVersion>(settingDto.Os);
        }

        public void VersionIsValid(SettingDto settingDto)
        {
            FeatureConfigReader.MapAppVersion(settingDto.AppVersion);
        }

        public void ValueMatchesType(ConfigDto configDto, SettingDto settingDto)
        {
            var matches = configDto.Type switch
            {
                "int" => settingDto.Value is int || settingDto.Value is long,
                "bool" => settingDto.Value is bool,
                "string" => settingDto.Value is string,
                _ => false
            };

            if (!matches)
            {
                throw new FeatureConfigException($"[{configDto.Feature}] value [{settingDto.Value}] is not of type [{configDto.Type}]");
            }
        }

        /// <summary>
        /// An Additional block, when given, must hold some rule: the default custom validator
        /// rejects every setting that has one.
        /// </summary>
        public void AdditionalParametersAreValid(SettingDto settingDto)
        {
            if (settingDto.Additional != null && !settingDto.Additional.HasValues)
            {
                throw new FeatureConfigException("Setting's additional parameters are empty");
            }
        }

        /// <summary>
        /// The reader drops names it does not know; strict validation refuses them.
        /// </summary>
        private static void AllNamesAreKnown<T>(string? names) where T : struct
        {
            if (string.IsNullOrEmpty(names))
            {
                return;
            }

            var unknown = names.Split(',')
                .Select(l => l.Trim())
                .Where(l => l.GetEnumValueByDescription<T>().Equals(default(T)))
                .ToArray();

            if (unknown.Length != 0)
            {
                throw new FeatureConfigException($"Unknown {typeof(T).Name} values: [{string.Join(",", unknown)}]");
            }
        }
    }
}
