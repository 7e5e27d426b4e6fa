/*
 * Fills the analytics library's device context from values read through DevicePropertiesGetter,
 * and empties it again. Set and Clear cover the same ten fields with one library call each, so
 * Clear calls the unset for every field that Set writes.
 */
using EvriLix.Analytics.Interfaces;
using EvriLix.Analytics.LibMoose;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Analytics.LibMoose
{
    public class DeviceContextSetter : IDeviceContextSetter
    {
        /// <summary>
        /// The library setters' return values are discarded, so Set reports no failure to its
        /// caller.
        /// </summary>
        public void Set()
        {
            moosedalneriocsharp.dalnerio_set_deviceContext_brand(DevicePropertiesGetter.Manufacturer());
            // The fingerprint is turned into its string form with ToString before it is passed.
            moosedalneriocsharp.dalnerio_set_deviceContext_fp(DevicePropertiesGetter.DeviceFingerPrint().ToString());
            moosedalneriocsharp.dalnerio_set_deviceContext_location_city("N/A"); // Currently we ignore these
            moosedalneriocsharp.dalnerio_set_deviceContext_location_country("N/A");
            moosedalneriocsharp.dalnerio_set_deviceContext_location_region("N/A");
            moosedalneriocsharp.dalnerio_set_deviceContext_model(DevicePropertiesGetter.Model());
            moosedalneriocsharp.dalnerio_set_deviceContext_os(DevicePropertiesGetter.OS());
            moosedalneriocsharp.dalnerio_set_deviceContext_resolution(DevicePropertiesGetter.MainScreenResolution());
            // The device type is the fixed value Desktop, not a value read from the device.
            moosedalneriocsharp.dalnerio_set_deviceContext_type(DalnerioDeviceType.Desktop);
            moosedalneriocsharp.dalnerio_set_deviceContext_timeZone(DevicePropertiesGetter.TimeZone());
        }

        public void Clear()
        {
            moosedalneriocsharp.dalnerio_unset_deviceContext_brand();
            moosedalneriocsharp.dalnerio_unset_deviceContext_fp();
            moosedalneriocsharp.dalnerio_unset_deviceContext_location_city();
            moosedalneriocsharp.dalnerio_unset_deviceContext_location_country();
            moosedalneriocsharp.dalnerio_unset_deviceContext_location_region();
            moosedalneriocsharp.dalnerio_unset_deviceContext_model();
            moosedalneriocsharp.dalnerio_unset_deviceContext_os();
            moosedalneriocsharp.dalnerio_unset_deviceContext_resolution();
            moosedalneriocsharp.dalnerio_unset_deviceContext_type();
            moosedalneriocsharp.dalnerio_unset_deviceContext_timeZone();
        }
    }
}
