/*
 * Wraps a crash-reporting client that Register creates once and the four reporting methods then
 * use to send an exception at a chosen severity. Until Register has run, the client is null and
 * every reporting call does nothing. Any exception thrown while notifying is caught and dropped,
 * so a failed report never reaches the caller. Fatal passes the severity directly, while the other
 * three wrap it in a handled state that marks the severity as user-specified.
 */
using Bugsnag;
using Bugsnag.Payload;
using EvriLix.Infrastructure.CrashReporting.Interfaces;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Infrastructure.CrashReporting;

[AppScope(Scope.Singleton, true)]
public class BugsnagCrashReporter : IBugsnagCrashReporter
{
    private Client? _client;

    private readonly string _apiKey = "YOUR_BUGSNAG_API_KEY";

    public void Register()
    {
        // Calling Register again keeps the existing client, so only the first call builds a
        // configuration.
        if (_client is null)
            RegisterReporter();
    }

    public void Fatal(System.Exception e)
    {
        try
        {
            // Unlike the other methods, this passes the bare severity rather than a user-specified
            // handled state.
            _client?.Notify(e, Severity.Error);
        }
        catch (System.Exception)
        {
        }
    }

    public void Error(System.Exception e)
    {
        try
        {
            _client?.Notify(e, HandledState.ForUserSpecifiedSeverity(Severity.Error));
        }
        catch (System.Exception)
        {
        }
    }

    public void Warning(System.Exception e)
    {
        try
        {
            _client?.Notify(e, HandledState.ForUserSpecifiedSeverity(Severity.Warning));
        }
        catch (System.Exception)
        {
        }
    }

    public void Info(System.Exception e)
    {
        try
        {
            _client?.Notify(e, HandledState.ForUserSpecifiedSeverity(Severity.Info));
        }
        catch (System.Exception)
        {
        }
    }

    private void RegisterReporter()
    {
        // The reported app version comes from application settings, and both notify and session
        // traffic go to explicit endpoints.
        var bugsnagConfig = new Bugsnag.Configuration
        {
            ApiKey = _apiKey,
            AppVersion = EvriLix.Core.Functional.ApplicationSettings.GetAppVersionForMonitoring(),
            Endpoint = new System.Uri("https://bugs-notify.crashreports.example/"),
            SessionEndpoint = new System.Uri("https://bugs-sessions.crashreports.example/")
        };

        _client = new Client(bugsnagConfig);
    }
}
