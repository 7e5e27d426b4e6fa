/*
 * Builds a Bugsnag client and hands it three things: a configuration with a release stage derived
 * from runtime information, the custom queued delivery owned by this instance, and every report
 * processor whose ShouldProcess returns true at construction, registered as a before-notify
 * callback. Notifications go through NotifySafe, which swallows any failure. FlushReports waits on
 * this instance's own delivery queue. StopDelivery instead reaches into the library's shared
 * ThreadQueueDelivery singleton through reflection, which is a separate object from the delivery
 * passed to the client.
 */
using System;
using System.Linq;
using Bugsnag;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using Payload = Bugsnag.Payload;

namespace EvriLix.Logging;

class BugsnagClientCore : IBugsnagClientCore
{
    private const string API_KEY = "YOUR_BUGSNAG_API_KEY";
    private const string ENVIRONMENT_QA = "qa";
    private const string ENVIRONMENT_RC = "rc";

    private readonly IRuntimeInformation _runtimeInformation;
    private readonly FlushableBugsnagDelivery _delivery;
    private readonly Client _client;

    public BugsnagClientCore(IBugsnagReportProcessor[] reportProcessors, IRuntimeInformation runtimeInformation)
    {
        _runtimeInformation = runtimeInformation;

        var clientConfiguration = GetClientConfiguration();
        _delivery = new FlushableBugsnagDelivery(new System.Net.Http.HttpClient());
        _client = new Client(clientConfiguration, _delivery, new Breadcrumbs(clientConfiguration), new SessionTracker(clientConfiguration));

        // ShouldProcess is evaluated once here, so a processor that returns false is never
        // registered and never consulted again for this client's lifetime. Callbacks are
        // registered in the order of the injected array.
        foreach (var processor in reportProcessors.Where(r => r.ShouldProcess()).ToArray())
        {
            _client.BeforeNotify(processor.UpdateReport);
        }
    }

    public void NotifySafe(Exception e, Payload.HandledState handledState)
    {
        try
        {
            _client.Notify(e, handledState);
        }
        catch (Exception)
        {
            // Mustn't throw, it's intended to be called only from error handling logic
        }
    }

    /// <summary>
    /// Cancels the token source held by the library's shared ThreadQueueDelivery through reflection;
    /// returns false when that private field is absent or unset, so callers must handle the false
    /// case.
    /// </summary>
    public bool StopDelivery()
    {
        try
        {
            var cancellationTokenSourceField = typeof(ThreadQueueDelivery)
                .GetField("_cancellationTokenSource", System.Reflection.BindingFlags.NonPublic |
                    System.Reflection.BindingFlags.Instance);

            var cancellationTokenSource =
                (System.Threading.CancellationTokenSource?)cancellationTokenSourceField?.GetValue(
                    ThreadQueueDelivery.Instance);
            if (cancellationTokenSource == null)
            {
                return false;
            }

            // This cancels only the library's shared queue; the FlushableBugsnagDelivery held in
            // _delivery keeps running, so FlushReports still waits on its own queue.
            cancellationTokenSource.Cancel();
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public bool FlushReports(TimeSpan timeout)
    {
        // True when every payload queued so far has been sent before the timeout elapses, false
        // otherwise.
        return _delivery.Flush(timeout);
    }

    private Configuration GetClientConfiguration()
    {
        // AutoNotify is false, so reports go out only through explicit Notify calls.
        // ProjectNamespaces marks matching frames as in-project, which processors may later switch
        // off frame by frame.
        var configuration = new Configuration
        {
            ApiKey = API_KEY,

            AppType = "EvriLix Windows",
            Endpoint = new Uri("https://bugs-notify.vendor.example/"),
            SessionEndpoint = new Uri("https://bugs-sessions.vendor.example/"),
            AppVersion = CoreSettings.Version.ToString(),

            AutoNotify = false,
            ProjectNamespaces = new[]
            {
                "EvriLix"
            }
        };

        // For the prod build, leave env variable empty
        if (!_runtimeInformation.IsProd())
            configuration.ReleaseStage = ENVIRONMENT_QA;

        // For the RC build, add env "rc"
        if (_runtimeInformation.IsRC())
            configuration.ReleaseStage = ENVIRONMENT_RC;

        // The order of the two checks decides the stage. A non-prod RC build first gets qa, which
        // rc then overwrites. A prod RC build also ends as rc. A prod non-RC build leaves
        // ReleaseStage unset.
        return configuration;
    }
}
