/*
 * Adds the device id to every report's payload. When known, it also sets the current user's id as
 * the report user and adds the user UUID as metadata. A null id or UUID is simply omitted.
 */
using Bugsnag.Payload;
using User = Bugsnag.Payload.User;

namespace EvriLix.Logging;

class UserProcessor : IBugsnagReportProcessor
{
    public bool ShouldProcess() => true;

    public void UpdateReport(Report report)
    {
        report.Event.AddToPayload("device", new Device(DeviceIdReader.DeviceId));

        string? userId = CurrentUserReader.CurrentUserId;
        if (userId is not null)
        {
            report.Event.User = new User { Id = userId };
        }

        string? userUuid = CurrentUserReader.CurrentUserUuid;
        if (userUuid is not null)
        {
            report.Event.Metadata["User UUID"] = userUuid;
        }
    }
}
