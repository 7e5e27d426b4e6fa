using System.Text;
using NLog;
using NLog.Layouts;
using NLog.LayoutRenderers;
using EvriLix.Shared.Core;
using EvriLix.Shared.Core.Services;

namespace EvriLix.Logging;

[LayoutRenderer("obfuscated-message")]
internal class ObfuscatedMessageRenderer : MessageLayoutRenderer
{
    protected override void Append(StringBuilder builder, LogEventInfo logEvent)
    {
        if (logEvent.LoggerName.StartsWith("EvriLix"))
        {
            base.Append(builder, logEvent);
            return;
        }

        // In other logger: obfuscate all file paths.
        var obfuscatedMessage = FilePathsObfuscator.ObfuscateFilePaths(logEvent.FormattedMessage);
        builder.Append(obfuscatedMessage);
    }
}
