using System.Threading.Tasks;

namespace EvriLix.SysTray.Services.DeepLink
{
	/// <summary>
	/// Takes the sign-in link that a launch of the main app hands on; the outcome goes back to the
	/// running app through IDeepLinkClientGrpcService.
	/// </summary>
	public interface IDeepLinkTrayGrpcService
	{
		Task HandleDeepLink(string[] args);
	}
}
