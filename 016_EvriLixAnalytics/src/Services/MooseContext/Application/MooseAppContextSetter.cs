/*
 * Exposes the native application context entries for name, platform, architecture and version as
 * one-line private wrappers. Each setter passes a native function, its value and
 * LogSettingContextFailure to the inherited SetContext and returns the AnalyticsAppResult it
 * produces. Each unset wrapper uses the SetContext overload without a value, so the native entry
 * is cleared instead of overwritten.
 */
using EvriLix.Analytics.Enums;
using EvriLix.Analytics.Interfaces.MooseContext.Application;

namespace EvriLix.Analytics.Services.MooseContext.Application
{
    public class MooseAppContextSetter : MooseContextSetterService, IMooseAppContextSetter
    {
        /// <summary>
        /// The value string goes to SetContext unchanged; any checking or failure handling happens
        /// in SetContext and the LogSettingContextFailure callback, not here.
        /// </summary>
        private AnalyticsAppResult SetApplicationNameValue(string value)
            => SetContext(moosedalneriocsharp.dalnerio_set_context_application_name, value, LogSettingContextFailure);

        private AnalyticsAppResult SetApplicationPlatformValue(string value)
            => SetContext(moosedalneriocsharp.dalnerio_set_context_application_platform, value, LogSettingContextFailure);

        private AnalyticsAppResult SetApplicationArchValue(string value)
            => SetContext(moosedalneriocsharp.dalnerio_set_context_application_arch, value, LogSettingContextFailure);

        private AnalyticsAppResult SetApplicationVersionValue(string value)
            => SetContext(moosedalneriocsharp.dalnerio_set_context_application_version, value, LogSettingContextFailure);

        private AnalyticsAppResult UnSetCloudStorageQuotaValue()
            => SetContext(moosedalneriocsharp.dalnerio_unset_context_application_name, LogSettingContextFailure);

        private AnalyticsAppResult UnSetApplicationPlatformValue()
            => SetContext(moosedalneriocsharp.dalnerio_unset_context_application_platform, LogSettingContextFailure);

        private AnalyticsAppResult UnSetApplicationArchValue()
            => SetContext(moosedalneriocsharp.dalnerio_unset_context_application_arch, LogSettingContextFailure);

        private AnalyticsAppResult UnSetApplicationVersionValue()
            => SetContext(moosedalneriocsharp.dalnerio_unset_context_application_version, LogSettingContextFailure);
    }
}
