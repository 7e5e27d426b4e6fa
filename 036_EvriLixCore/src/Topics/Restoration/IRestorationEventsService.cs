/*
 * Declares three parameterless Task operations for restoration; none returns a value.
 */
using System.Threading.Tasks;

namespace EvriLix.Core.Topics.Restoration
{
    public interface IRestorationEventsService
    {
        Task RestoreConfigExecuted();
        Task RestoreOptionsEnabled();
        Task RestoreExtensionsExecuted();
    }
}
