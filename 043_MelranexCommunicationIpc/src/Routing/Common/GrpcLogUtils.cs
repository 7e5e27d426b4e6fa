/*
 * Writes one debug line per routed call, and builds the text only when Debug logging is enabled.
 * For example, interface `A.B.IFoo`, method `Get`, arguments `["1","2"]`, result `true` and
 * isClient false give `[SERVER] GRPC: IFoo.Get(1,2)->true`.
 */
using System.Linq;
using Melranex.Communication.Ipc.Core.Logging;

namespace Melranex.Communication.Ipc.Routing.Common
{
    internal static class GrpcLogUtils
    {
        private const string ServerLog = "SERVER";
        private const string ClientLog = "CLIENT";

        public static void LogCallOnMethodWithResult(this string[] requestArguments,
                                                     string interfaceName, string methodName,
                                                     string resultData, bool isClient)
        {
            if (!IpcLogger.ShouldLog(LogLevel.Debug))
            {
                return;
            }
            var logLine = LogMessageText(requestArguments, interfaceName, methodName, isClient) + "->" + resultData;

            IpcLogger.IpcLog.Debug(logLine);
        }

        static string LogMessageText(string[] requestArguments, string interfaceName, string methodName,
                                     bool isClient)
        {
            var additionalInformation = isClient ? ClientLog : ServerLog;
            // Only the part after the last dot is kept; a name with no dots is used whole.
            var shortenedInterfaceName = interfaceName.Split('.').Last();

            return $"[{additionalInformation}] GRPC: {shortenedInterfaceName}.{methodName}({string.Join(",", requestArguments)})";
        }
    }
}
