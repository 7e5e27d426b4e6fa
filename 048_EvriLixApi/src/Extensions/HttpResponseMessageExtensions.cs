/*
 * Logging helper for HTTP calls: a non-success response is logged as a warning with method, path
 * without query string and numeric status, then returned unchanged for chaining.
 */
using System.Web;
using System.Net.Http;
using EvriLix.Logging.Interfaces;

namespace EvriLix.Api.Extensions
{
	static class HttpResponseMessageExtensions

	{
		public static HttpResponseMessage LogResult(this HttpResponseMessage response, HttpRequestMessage request, IMelranexLogger logger)
		{
			if (!response.IsSuccessStatusCode)
			{
				var message = $"Request to `{request.Method} {request.RequestUri.AbsolutePath }` failed with error code `{(int)response.StatusCode}`.";
				logger.Warning(message);
			}

			return response;
		}
	}
}
