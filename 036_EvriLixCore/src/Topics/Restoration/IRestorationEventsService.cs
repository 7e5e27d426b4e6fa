using System.Threading.Tasks;
using EvriLix.Core.UserSession.Interface;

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
