using System.Threading.Tasks;
using EvriLix.Core.UserSession.Interface;
using EvriLix.Data.Analytics;

namespace EvriLix.Core.Topics.Restoration
{
    /// <summary>
    /// Contract for analytics events raised during restoration.
    /// </summary>
    public interface IRestorationEventsService
    {
        Task RestoreConfigExecuted();
        Task RestoreOptionsEnabled();
        Task RestoreExtensionsExecuted();
    }
}
