/*
 * Turns a numeric API error code into a localized message; codes not in the map give an empty
 * string.
 */
using System.Collections.Generic;
using EvriLix.Data.Languages;

namespace EvriLix.Api
{
	public static class ApiErrorResolver
	{
		private static Dictionary<int, string> _errorsMap = new()
		{
			[4025] = Strings.OrganizationUserLimitReached
		};

		public static string GetError(int errorCode) =>
			_errorsMap.TryGetValue(errorCode, out var errorMessage) ? errorMessage : string.Empty;
	}
}
