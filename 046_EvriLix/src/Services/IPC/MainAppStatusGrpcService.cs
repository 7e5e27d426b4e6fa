/*
 * Answers IPC callers whether the main app is locked by wrapping the current
 * SettingsManager.IsMainAppLocked value in an already completed task.
 */
using System.Threading.Tasks;
using Melranex.Communication.Ipc.Annotations;
using EvriLix.Core.Contracts;
using EvriLix.Core.Settings;

// ReSharper disable once CheckNamespace
namespace EvriLix.Services.IPC
{
    public class MainAppStatusGrpcService : IGrpcService<IMainAppStatusGrpcService>, IMainAppStatusGrpcService
    {
        public Task<bool> IsAppLocked()
        {
            return Task.FromResult(SettingsManager.IsMainAppLocked);
        }
    }
}
