using Castle.DynamicProxy;
using EvriLix.Analytics.Enums;
using EvriLix.Core.Contracts;

namespace EvriLix.Analytics.Interceptors;

/// <summary>
/// An interceptor that lets the intercepted call proceed only when the user allows sharing statistics.
/// </summary>
public class ShareStatsInterceptor : IInterceptor
{
    private readonly IUserSettingsManager _userSettingsManager;

    public ShareStatsInterceptor(IUserSettingsManager userSettingsManager)
    {
        _userSettingsManager = userSettingsManager;
    }

    public void Intercept(IInvocation invocation)
    {
        var shareStatsEnabled = _userSettingsManager.GetShareStats();

        if (!shareStatsEnabled)
        {
            // The setting is read on every call, so a change takes effect at once. A skipped call
            // returns this value, so intercepted methods must return a type it can be assigned to.
            invocation.ReturnValue = AnalyticsAppResult.ShareStatsDisabled;
            return;
        }

        invocation.Proceed();
    }
}
