// Stand-in for .NET Framework's System.Net.Http.WebRequestHandler (System.Net.Http.WebRequest.dll), which .NET
// does not ship and no registry serves: the HttpClientHandler that sends the requests, with the ReadWriteTimeout
// that the callers set. .NET's handler has no per-read timeout, so the value is kept only; the HttpClient's
// Timeout still bounds each whole request.
namespace System.Net.Http
{
    public class WebRequestHandler : HttpClientHandler
    {
        /// <summary>
        /// In milliseconds, as in the original.
        /// </summary>
        public int ReadWriteTimeout { get; set; } = 300000;
    }
}
