using System.Threading.Tasks;
using Melranex.Authentication.Interfaces;
using Melranex.Communication.Ipc.Annotations;
using EvriLix.Data.Contracts.DeepLink;
using EvriLix.Data.Enums;

namespace EvriLix.SysTray.Services.DeepLink
{
	/// <summary>
	/// Validates the link, signs in with its exchange token and reports an invalid link or a failed
	/// sign-in to the app; a successful sign-in reaches the app through the authenticator.
	/// </summary>
	public class DeepLinkTrayGrpcService : IGrpcService<IDeepLinkTrayGrpcService>, IDeepLinkTrayGrpcService
	{
		private readonly IDeepLinkService _deepLinkService;
		private readonly IAuthenticatorService _authenticatorService;
		private readonly IDeepLinkClientGrpcService _deepLinkClientGrpcService;

		public DeepLinkTrayGrpcService(
			IDeepLinkService deepLinkService,
			IAuthenticatorService authenticatorService,
			IDeepLinkClientGrpcService deepLinkClientGrpcService)
		{
			_deepLinkService = deepLinkService;
			_authenticatorService = authenticatorService;
			_deepLinkClientGrpcService = deepLinkClientGrpcService;
		}

		public async Task HandleDeepLink(string[] args)
		{
			var deepLink = _deepLinkService.ParseAndValidateDeepLinkArgs(args);
			if (!deepLink.Success)
			{
				await _deepLinkClientGrpcService.NotifyDeepLinkFailure(deepLink.Error);
				return;
			}

			await _deepLinkClientGrpcService.AuthenticationRequestReceivedWithDeepLink();

			var exchangeToken = deepLink.Value.ExchangeToken;
			var signIn = deepLink.Value.LoginType == LoginType.SignUp
				? await _authenticatorService.RegisterPostDeepLink(exchangeToken)
				: await _authenticatorService.LoginPostDeepLink(exchangeToken);
			if (!signIn.Success)
			{
				await _deepLinkClientGrpcService.NotifyDeepLinkFailure(signIn.Error);
			}
		}
	}
}
