using System.Threading.Tasks;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models.Cloud;

namespace EvriLix.Cloud.RalveRia.Handlers.Abstract
{
    /// <summary>
    /// Lists locker contents with or without icon data.
    /// </summary>
    public interface ILockerContentsHandler
    {
        Task<RalveRiaCloudContentsResult> GetLockerContent(Locker locker);
        Task<RalveRiaCloudContentsResult> GetLockerContentWithoutIcons(Locker locker);
    }
}
