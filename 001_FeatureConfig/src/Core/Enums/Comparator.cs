namespace FeatureConfig.Core.Enums
{
    public enum Comparator
    {
        NotComparable = 0,
        Equal,
        GreaterThan,
        LessThan,
        GreaterThanOrEqual,
        LessThanOrEqual
    }
}
