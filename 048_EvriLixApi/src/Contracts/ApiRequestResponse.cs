/*
 * Immutable result of one API call: a success flag, the raw response text and the HTTP status
 * code, all fixed at construction.
 */
using System.Net;

namespace EvriLix.Api.Contracts
{
    internal class ApiRequestResponse
    {
        public bool Success { get; }
        public string Response { get; }
        public HttpStatusCode StatusCode { get; }
        
        public ApiRequestResponse(bool success, string response, HttpStatusCode statusCode)
        {
            Success = success;
            Response = response;
            StatusCode = statusCode;
        }
    }
}
