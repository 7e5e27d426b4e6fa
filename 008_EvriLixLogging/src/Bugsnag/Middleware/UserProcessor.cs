using Bugsnag.Payload;
using EvriLix.Logging.Bugsnag.Contracts;
using EvriLix.Logging.Services;

namespace EvriLix.Logging.Bugsnag.Middleware;

class UserProcessor : IBugsnagReportProcessor
{
    public bool ShouldProcess()
    {
        return true;
    }

    public void UpdateReport(Report report)
    {
        // The device ID is dereferenced without a null check, so it must already be set before any
        // report is built.
        report.Event.AddToPayload("device", new Device(DeviceIdReader.DeviceId!)); // For Bugsnag the desktop version substitutes mac, that's why we want to include it here to all events coming from the desktop version
        string? currentUserId = CurrentUserReader.CurrentUserId;
        if (currentUserId != null)
        {
            // No user is set on the report when nobody is signed in.
            report.Event.User = new User { Id = currentUserId }; // Id is not anonymized so we can search for people with specific issues
        }
    }
}
