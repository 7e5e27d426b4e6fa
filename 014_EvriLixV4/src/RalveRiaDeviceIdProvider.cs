/*
 * Exposes the journal info's device id as the IDeviceIdProvider value, reading it on each access.
 */
using EvriLix.Shared.Contracts.V4;

namespace EvriLix.V4;

public class RalveRiaDeviceIdProvider : IDeviceIdProvider
{
    private readonly IRalveRiaJournalInfo _journalInfo;

    public RalveRiaDeviceIdProvider(IRalveRiaJournalInfo journalInfo)
    {
        _journalInfo = journalInfo;
    }

    public Guid? DeviceId => _journalInfo.DeviceId;
}
