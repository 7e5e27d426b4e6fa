/*
 * Update contract for the tray that joins the update tray service to its gRPC service mark and
 * adds the update channel plus async Initialize and Shutdown.
 */
using Melranex.Communication.Ipc.Annotations;
using EvriLix.Data.Enums;
using EvriLix.Data.Update.Interfaces;
using System.Threading.Tasks;

namespace EvriLix.SysTray.Services.Update
{
	public interface IUpdateServiceManager : IUpdateTrayService, IGrpcService<IUpdateTrayService>
	{
		UpdateChannel UpdateChannel { get; }

		Task Initialize();

		Task Shutdown();
	}
}
