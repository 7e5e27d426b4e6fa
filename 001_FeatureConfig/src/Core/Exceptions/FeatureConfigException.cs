using System;

namespace FeatureConfig.Core.Exceptions
{
    /// <summary>
    /// A config that fails validation or mapping.
    /// </summary>
    public class FeatureConfigException : Exception
    {
        public FeatureConfigException(string message) : base(message)
        {
        }

        public FeatureConfigException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
