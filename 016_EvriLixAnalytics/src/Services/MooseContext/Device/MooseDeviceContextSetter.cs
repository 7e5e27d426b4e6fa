/*
 * Publishes the desktop device's properties to the native device context and can clear them again.
 * SetDeviceContext reads manufacturer, fingerprint, model, screen resolution, time zone and OS
 * from DevicePropertiesGetter. It pushes each of these, together with fixed location strings and a
 * desktop device type, through one-line wrappers over the inherited SetContext. Unset clears the
 * same ten entries through the SetContext overload that takes no value. The class has no fields of
 * its own, so every value is read fresh on each SetDeviceContext call.
 */
using EvriLix.Analytics.Enums;
using EvriLix.Analytics.Interfaces.MooseContext.Device;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Analytics.Services.MooseContext.Device
{
    public class MooseDeviceContextSetter : MooseContextSetterService, IMooseDeviceContextSetter
    {
        /// <summary>
        /// Sets ten entries in a fixed order and ignores each returned AnalyticsAppResult, so
        /// failures reach only LogSettingContextFailure and do not halt the sequence.
        /// </summary>
        public void SetDeviceContext()
        {
            SetBrandValue(DevicePropertiesGetter.Manufacturer());
            // Converted with ToString because the fingerprint setter takes only a string.
            SetFingerprintValue(DevicePropertiesGetter.DeviceFingerPrint().ToString());
            // City, country and region are always the literal "N/A"; no location lookup happens
            // here.
            SetCityValue("N/A");
            SetCountryValue("N/A");
            SetRegionValue("N/A");
            SetModelValue(DevicePropertiesGetter.Model());
            SetResolutionValue(DevicePropertiesGetter.MainScreenResolution());
            // The device type is fixed to desktop instead of being detected.
            SetTypeValue(DalnerioDeviceType.DalnerioDeviceTypeDesktop);
            // Time zone and OS are passed as the strings DevicePropertiesGetter returns, without
            // reformatting.
            SetTimeZoneValue(DevicePropertiesGetter.TimeZone());
            SetOsValue(DevicePropertiesGetter.OS());
        }

        /// <summary>
        /// Clears exactly the ten entries that SetDeviceContext sets, and likewise ignores the
        /// results.
        /// </summary>
        public void Unset()
        {
            UnSetBrandValue();
            UnSetFingerprintValue();
            UnSetCityValue();
            UnSetCountryValue();
            UnSetRegionValue();
            UnSetModelValue();
            UnSetResolutionValue();
            UnSetTypeValue();
            UnSetTimeZoneValue();
            UnSetOsValue();
        }

        /// <summary>
        /// Each setter passes its value unchanged to SetContext with the shared failure callback;
        /// the string or enum argument type selects the matching SetContext overload.
        /// </summary>
        private AnalyticsAppResult SetBrandValue(string value)
            => SetContext(moosedalneriocsharp.dalnerio_set_context_device_brand, value, LogSettingContextFailure);

        private AnalyticsAppResult SetFingerprintValue(string value)
            => SetContext(moosedalneriocsharp.dalnerio_set_context_device_fp, value, LogSettingContextFailure);

        private AnalyticsAppResult SetCityValue(string value)
             => SetContext(moosedalneriocsharp.dalnerio_set_context_device_location_city, value, LogSettingContextFailure);

        private AnalyticsAppResult SetCountryValue(string value)
            => SetContext(moosedalneriocsharp.dalnerio_set_context_device_location_country, value, LogSettingContextFailure);

        private AnalyticsAppResult SetRegionValue(string value)
            => SetContext(moosedalneriocsharp.dalnerio_set_context_device_location_region, value, LogSettingContextFailure);

        private AnalyticsAppResult SetModelValue(string value)
             => SetContext(moosedalneriocsharp.dalnerio_set_context_device_model, value, LogSettingContextFailure);

        private AnalyticsAppResult SetOsValue(string value)
            => SetContext(moosedalneriocsharp.dalnerio_set_context_device_os, value, LogSettingContextFailure);

        private AnalyticsAppResult SetResolutionValue(string value)
            => SetContext(moosedalneriocsharp.dalnerio_set_context_device_resolution, value, LogSettingContextFailure);

        private AnalyticsAppResult SetTypeValue(DalnerioDeviceType value)
            => SetContext(moosedalneriocsharp.dalnerio_set_context_device_type, value, LogSettingContextFailure);

        private AnalyticsAppResult SetTimeZoneValue(string value)
            => SetContext(moosedalneriocsharp.dalnerio_set_context_device_timeZone, value, LogSettingContextFailure);

        /// <summary>
        /// Unset wrappers call the SetContext overload without a value, which clears the native
        /// entry instead of writing an empty one.
        /// </summary>
        private AnalyticsAppResult UnSetBrandValue()
            => SetContext(moosedalneriocsharp.dalnerio_unset_context_device_brand, LogSettingContextFailure);

        private AnalyticsAppResult UnSetFingerprintValue()
            => SetContext(moosedalneriocsharp.dalnerio_unset_context_device_fp, LogSettingContextFailure);

        private AnalyticsAppResult UnSetCityValue()
            => SetContext(moosedalneriocsharp.dalnerio_unset_context_device_location_city, LogSettingContextFailure);

        private AnalyticsAppResult UnSetCountryValue()
            => SetContext(moosedalneriocsharp.dalnerio_unset_context_device_location_country, LogSettingContextFailure);

        private AnalyticsAppResult UnSetRegionValue()
            => SetContext(moosedalneriocsharp.dalnerio_unset_context_device_location_region, LogSettingContextFailure);

        private AnalyticsAppResult UnSetModelValue()
            => SetContext(moosedalneriocsharp.dalnerio_unset_context_device_model, LogSettingContextFailure);

        private AnalyticsAppResult UnSetOsValue()
            => SetContext(moosedalneriocsharp.dalnerio_unset_context_device_os, LogSettingContextFailure);

        private AnalyticsAppResult UnSetResolutionValue()
            => SetContext(moosedalneriocsharp.dalnerio_unset_context_device_resolution, LogSettingContextFailure);

        private AnalyticsAppResult UnSetTypeValue()
            => SetContext(moosedalneriocsharp.dalnerio_unset_context_device_type, LogSettingContextFailure);

        private AnalyticsAppResult UnSetTimeZoneValue()
            => SetContext(moosedalneriocsharp.dalnerio_unset_context_device_timeZone, LogSettingContextFailure);
    }
}
