using System.Threading.Tasks;

using EvriLix.Data.Enums;

namespace EvriLix.Core.Topics.AppLifecycle
{
    public interface IAppLifecycleEventsService
    {
        Task ApplicationCloseSysTray();
        Task ApplicationCloseClient();
        /// <summary>
        /// Records which entry point opened the app.
        /// </summary>
        Task OpenApp(LockerSource lockerSource);
    }
}
