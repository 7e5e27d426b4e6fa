/*
 * Declares asynchronous update notifications. Only AppUpdatesFound returns a value, an
 * UpdateAction given in answer to the supplied UpdateInfo.
 */
using System.Threading.Tasks;
using Melranex.Common.Classes;
using EvriLix.Data.Update.Enums;

namespace EvriLix.Data.Update.Interfaces
{
    public interface IUpdateMessagingGrpcService
    {
        Task<UpdateAction> AppUpdatesFound( UpdateInfo updateInfo );
        Task AppUpdateInstalled();

        Task AppShutdownRequired( UpdateInfo updateInfo );
        Task SystemRebootRequired();

        Task NoAppUpdatesFound();
    }
}
