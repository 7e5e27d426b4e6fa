// Stand-in for .NET Framework's System.Web.HttpException (System.Web.dll), which .NET does not ship and no
// registry serves: the exception that the callers throw for a failed HTTP call, with its message.
namespace System.Web
{
    public class HttpException : Exception
    {
        public HttpException(string message) : base(message)
        {
        }
    }
}
