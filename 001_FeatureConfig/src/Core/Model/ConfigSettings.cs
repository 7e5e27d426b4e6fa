using System;

namespace FeatureConfig.Core.Model
{
    public class ConfigSettings
    {
        /// <summary>
        /// How long a synchronized config is used before the next read synchronizes it again.
        /// </summary>
        public TimeSpan RefreshTimeSpan { get; set; }
    }
}
