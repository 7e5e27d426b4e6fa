/*
 * Reports exceptions to Bugsnag as error, warning, info or unhandled, each with an optional
 * callsite. It can also stop delivery and flush pending reports within a timeout.
 */
namespace EvriLix.Shared.Contracts.Logging;

public interface IBugsnagErrorLogger
{
    void Init();

    void Error(Exception ex, string? callsite = null);

    void Warning(Exception ex, string? callsite = null);

    void Info(Exception ex, string? callsite = null);

    void Unhandled(Exception ex, string? callsite = null);

    bool StopDelivery();

    bool FlushReports(TimeSpan timeout);
}
