using FeatureConfig.Core.Enums;
using System;

namespace FeatureConfig.Core.Model
{
    /// <summary>
    /// The app versions a setting applies to: those that compare to AppVersion as the operator says.
    /// </summary>
    public class VersionComparator
    {
        public VersionComparator(Comparator comparisonOperator, Version? appVersion)
        {
            ComparisonOperator = comparisonOperator;
            AppVersion = appVersion;
        }

        public Comparator ComparisonOperator { get; }

        public Version? AppVersion { get; }

        public static VersionComparator NotRequired()
        {
            return new VersionComparator(Comparator.NotComparable, null);
        }
    }
}
