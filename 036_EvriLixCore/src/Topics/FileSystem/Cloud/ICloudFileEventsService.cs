/*
 * Extends the common file events with two async sync-setting conversion events.
 */
using System.Threading.Tasks;

using EvriLix.Core.Topics.Common.FileEvents;

namespace EvriLix.Core.Topics.FileSystem.Cloud
{
    public interface ICloudFileEventsService : ICommonFileEventsService
    {
        Task ConvertSyncSettingsToCloudAndLocally();
        Task ConvertSyncSettingsToCloudOnly();
    }
}
