/*
 * Extends the common locker events with local locker events for converting to a cloud locker and
 * for mount failures, which carry a cloud flag and a ContainerAccessFailReason.
 */
using System.Threading.Tasks;

using EvriLix.Core.LockerConfig;
using EvriLix.Core.Topics.Common.LockerEvents;

namespace EvriLix.Core.Topics.FileSystem.Local
{
    public interface ILocalLockerEventsService : ICommonLockerEventsService, ICommonLockerCreationEventsService
    {
        #region LockerConvert

        Task ConvertToCloudLockerSuccess();

        #endregion

        Task LockerMountFailure(bool isCloudLocker, ContainerAccessFailReason failReason);

        Task ConvertToCloudLockerIntent();
    }
}
