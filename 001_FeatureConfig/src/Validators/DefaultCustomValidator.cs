/*
 * Default extra-parameter check: it accepts a setting only when the setting carries no additional
 * parameters object.
 */
using FeatureConfig.Core.Interfaces;
using Newtonsoft.Json.Linq;

namespace FeatureConfig.Validators
{
    public class DefaultCustomValidator : ICustomValidator
    {
        public bool Validate(JObject? jObject)
        {
            return jObject is null;
        }
    }
}
