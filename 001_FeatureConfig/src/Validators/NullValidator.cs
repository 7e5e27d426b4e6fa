using FeatureConfig.Core.Exceptions;

namespace FeatureConfig.Validators
{
    public class NullValidator
    {
        public void NotNull(object? value)
        {
            if (value is null)
            {
                throw new FeatureConfigException("Config contains a null where a value is required");
            }
        }
    }
}
