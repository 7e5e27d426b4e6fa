/*
 * Turns config JSON text into the FeatureConfigs model. Read validates the text first, throwing
 * FeatureConfigException on structural, null or value errors. It then deserializes the text into
 * DTOs and maps them. OS, architecture and channel fields are parsed from comma-separated
 * descriptions into enum values. The app version string, with an optional operator prefix, becomes
 * a VersionComparator.
 */
using Newtonsoft.Json;
using FeatureConfig.Core.Enums;
using FeatureConfig.Core.Exceptions;
using FeatureConfig.Core.Helpers;
using FeatureConfig.Core.Model;
using FeatureConfig.Core.Model.Dto;
using FeatureConfig.Validators;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace FeatureConfig
{
    internal static class FeatureConfigReader
    {
        public static FeatureConfigs? Read(string featureConfigJsonPath)
        {
            // The argument is JSON text, passed straight to the deserializer. Validation must run
            // first, because the mapping below iterates Configs and Settings without null checks.
            FeatureConfigValidator.ValidateJsonMainParts(featureConfigJsonPath);
            var featureConfigDto = JsonConvert.DeserializeObject<FeatureConfigDto>(featureConfigJsonPath);
            return GetConfig(featureConfigDto);
        }

        internal static FeatureConfigs GetConfig(FeatureConfigDto featureConfigDto)
        {
            // ToArray runs each lazy iterator once, so the returned model holds plain arrays.
            return new FeatureConfigs()
            {
                Version = featureConfigDto.Version,
                Configs = MapConfigs(featureConfigDto.Configs).ToArray()
            };
        }

        internal static IEnumerable<Config> MapConfigs(ConfigDto[] configsDto)
        {
            foreach (var configDto in configsDto)
            {
                var config = new Config()
                {
                    Feature = configDto.Feature,
                    Type = configDto.Type,
                    Settings = MapSettings(configDto.Settings).ToArray()
                };

                yield return config;
            }
        }

        internal static IEnumerable<Setting> MapSettings(SettingDto[] settingsDto)
        {
            foreach (var settingDto in settingsDto)
            {

                var setting = new Setting()
                {
                    Value = settingDto.Value,
                    Weight = settingDto.Weight,
                    Os = Map<PlatformVersion>(settingDto.Os).Where(l => l != 0).ToArray(),
                    Architecture = Map<ArchitectureType>(settingDto.Architecture).Where(l => l != 0).ToArray(),
                    Channel = Map<ChannelType>(settingDto.Channel).Where(l => l != 0).ToArray(),
                    AppVersion = MapAppVersion(settingDto.AppVersion),
                    Additional = settingDto.Additional
                };

                yield return setting;
            }
        }

        /// <summary>
        /// Null or empty input yields nothing. Otherwise the text is split on commas and each part
        /// trimmed, so "a, b" gives "a" and "b"; parts that map to null are skipped.
        /// </summary>
        internal static IEnumerable<T?> Map<T>(string? itemDto)
        {
            if (string.IsNullOrEmpty(itemDto))
            {
                yield break;
            }

            var itemsDto = itemDto.Split(',').Select(l => l.Trim()).ToArray();
            foreach (var itemDt in itemsDto)
            {
                var item = itemDt.GetEnumValueByDescription<T?>();

                if (item != null)
                {
                    yield return item;
                }
            }
        }

        internal static VersionComparator MapAppVersion(string? appVersionDto)
        {
            if (string.IsNullOrEmpty(appVersionDto))
            {
                // No version text means no version requirement.
                return VersionComparator.NotRequired();
            }

            // Equal is the default, so a bare version such as "1.2.3" must match exactly.
            var comparison = Comparator.Equal;
            var appVersionDtoClear = "";
            // Because the operators are capture groups, the matched operator stays in the result:
            // ">=1.2" splits into "", ">=", "1.2". ">=" and "<=" are listed before ">" and "<" so
            // the two-character operators match whole.
            var appVersionSplit = Regex.Split(appVersionDto, @"(>=)|(<=)|(>)|(<)");
            if (appVersionSplit.Length == 1)
            {
                appVersionDtoClear = appVersionSplit[0];
            }

            // Any other split length, e.g. "<1<2" giving five parts, leaves the text empty, so the
            // parse below fails and throws.
            if (appVersionSplit.Length == 3)
            {
                switch (appVersionSplit[1])
                {
                    case ">":
                        comparison = Comparator.GreaterThan;
                        break;
                    case "<":
                        comparison = Comparator.LessThan;
                        break;
                    case ">=":
                        comparison = Comparator.GreaterThanOrEqual;
                        break;
                    case "<=":
                        comparison = Comparator.LessThanOrEqual;
                        break;
                }
                // Any text before the operator, split[0], is ignored.
                appVersionDtoClear = appVersionSplit[2];
            }

            if (Version.TryParse(appVersionDtoClear, out var appVersion))
            {
                return new VersionComparator(comparison, appVersion);
            }

            // The message quotes the original text, operator included.
            throw new FeatureConfigException($"App version not recognized: {appVersionDto}");
        }
    }
}
