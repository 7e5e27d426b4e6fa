/*
 * Extends the common locker events with cloud locker events for converting to local and changing
 * sync settings, and with one that sends a dictionary of locker versions keyed by string.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using EvriLix.Core.Topics.Common.LockerEvents;

namespace EvriLix.Core.Topics.FileSystem.Cloud
{
    public interface ICloudLockerEventsService : ICommonLockerEventsService, ICommonLockerCreationEventsService
    {
        #region LockerConvert

        Task ConvertToLocalLockerSuccess();

        #endregion

        Task SendCloudLockersVersions(Dictionary<string, int> lockerVersions);

        Task ConvertToLocalLockerIntent();

        Task ChangeSyncSettingsToCloudOnly();

        Task ChangeSyncSettingsToCloudAndLocally();
    }
}
