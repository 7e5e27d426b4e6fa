/*
 * Carries one progress update from the cloud upload: text, percent, and error, log or info-message
 * flags.
 */
namespace EvriLix.CloudIntegration.Models
{
    public class ProgressMessage
    {
        public string Message { get; set; }

        public double ProgressPercent { get; set; }

        public bool IsError { get; set; }

        public bool IsLog { get; set; }

        public bool IsWarningMessageBow { get; set; }
    }
}
