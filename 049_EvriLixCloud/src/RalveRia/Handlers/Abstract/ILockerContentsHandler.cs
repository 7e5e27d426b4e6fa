/*
 * Contract for listing a locker's files in two forms: with thumbnail icons filled in, or without
 * them.
 */
using System.Threading.Tasks;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models.Cloud;

namespace EvriLix.Cloud.RalveRia.Handlers.Abstract {
    public interface ILockerContentsHandler {
        Task<RalveRiaCloudContentsResult> GetLockerContent(Locker locker);
        Task<RalveRiaCloudContentsResult> GetLockerContentWithoutIcons(Locker locker);
    }
}
