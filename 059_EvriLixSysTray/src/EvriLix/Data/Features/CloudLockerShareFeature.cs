/*
 * Declares the CloudLockerShare feature flag with a default of false, scoped as a singleton for
 * the tray app.
 */
using EvriLix.SystemBase.Utils;

namespace EvriLix.Data.Features
{
    [AppScope(Scope.Singleton, true, AppUsing.Tray)]
    public class CloudLockerShareFeature : ICloudLockerShareFeature, IFeature
    {
        private const string FEATURE_STRING = "CloudLockerShare";

        public string FeatureString => FEATURE_STRING;

        public bool DefaultValue => false;
    }    
}
