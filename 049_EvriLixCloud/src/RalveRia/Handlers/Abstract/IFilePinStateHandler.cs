/*
 * Contract for applying one bridge pin state to a set of files inside a given locker.
 */
using System.Threading.Tasks;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models.Cloud;
using Bridge = ralveria_bridge;

namespace EvriLix.Cloud.RalveRia.Handlers.Abstract {
    public interface IFilePinStateHandler {
        Task<RalveRiaResult> SetFilesPinState(Locker locker, RalveRiaFileInfo[] files, Bridge.MelranexPinState pinState);
    }
}
