/*
 * Turns an argument array into deep link arguments, wrapped in a Result.
 */
using Melranex.Authentication.Models;
using EvriLix.Core.Functional;

namespace EvriLix.SysTray.Services.DeepLink
{
	public interface IDeepLinkService
	{
		Result<DeepLinkArguments> ParseAndValidateDeepLinkArgs(string[] args);
	}
}
