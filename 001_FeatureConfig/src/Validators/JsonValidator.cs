using FeatureConfig.Core.Exceptions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;

namespace FeatureConfig.Validators
{
    public class JsonValidator
    {
        public void FileExist(string jsonPath)
        {
            if (!File.Exists(jsonPath))
            {
                throw new FeatureConfigException($"Config file [{jsonPath}] does not exist");
            }
        }

        public void IsValid(string json)
        {
            Parse(json, new JsonLoadSettings(), "Config is not valid JSON");
        }

        /// <summary>
        /// A property named twice in one object would otherwise silently keep only its last value.
        /// </summary>
        public void NoDuplication(string json)
        {
            Parse(json, new JsonLoadSettings { DuplicatePropertyNameHandling = DuplicatePropertyNameHandling.Error }, "Config has duplicated properties");
        }

        private static void Parse(string json, JsonLoadSettings settings, string error)
        {
            try
            {
                JToken.Parse(json, settings);
            }
            catch (JsonReaderException e)
            {
                throw new FeatureConfigException($"{error}: {e.Message}", e);
            }
        }
    }
}
