using Newtonsoft.Json.Linq;

namespace FeatureConfig.Core.Interfaces
{
    /// <summary>
    /// Judges a setting's Additional block; a setting is used only when this returns true.
    /// </summary>
    public interface ICustomValidator
    {
        bool Validate(JObject? jObject);
    }
}
