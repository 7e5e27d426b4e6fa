/*
 * Shared constant values: the two base locations for config files, the extensions for config and
 * hash files, and one build-number threshold.
 */
namespace FeatureConfig
{
    public class Consts
    {
        public const string QAFeatureConfigCdnUrl = "https://dummypath.com/apps/tests/windows/FeatureConfig/";

        public const string ProdFeatureConfigCdnUrl = "https://dummypath.com/apps/windows/FeatureConfig/";

        public const string JsonExtension = "json";

        public const string HashExtension = "sha1";

        public const int Windows11ReleaseBuildVersion = 22000;
    }
}
