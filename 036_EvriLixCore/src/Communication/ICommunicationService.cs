/*
 * Sends a ProxyMessage and returns its JSON response inside a Result, with a handler for
 * file-system changes and a check for a running app.
 */
using EvriLix.Core.Communication.Models;
using EvriLix.Core.Functional;
using EvriLix.Data.Events;
using System.Threading.Tasks;

namespace EvriLix.Core.Communication
{
    public interface ICommunicationService
    {
        Task<Result<JsonResponse>> SendMessage(ProxyMessage message);
        void OnFileSystemChanged(object sender, FileSystemChangeArgs e);
        bool CheckAppRunning();
    }
}
