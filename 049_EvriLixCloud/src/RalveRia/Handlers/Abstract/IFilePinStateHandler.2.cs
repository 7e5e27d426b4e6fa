using System.Threading.Tasks;
using EvriLix.Core.Communication.Models;
using EvriLix.Core.Functional;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models.Cloud;
using ralveria_bridge;

namespace EvriLix.Cloud.RalveRia.Handlers.Abstract
{
    /// <summary>
    /// Sets one pin state on every given file of a locker.
    /// </summary>
    public interface IFilePinStateHandler
    {
        /// <summary>
        /// The pin state decides whether files are kept locally or released.
        /// </summary>
        Task<RalveRiaResult> SetFilesPinState(Locker          locker,
            RalveRiaFileInfo[] files,
            MelranexPinState     pinState);
    }
}
