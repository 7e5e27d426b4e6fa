/*
 * Pairs a string identifier with a boolean default value, for implementers to supply.
 */
namespace EvriLix.Data.Features
{
    public interface IFeature
    {
        string FeatureString { get; }

        bool DefaultValue { get; }
    }
}
