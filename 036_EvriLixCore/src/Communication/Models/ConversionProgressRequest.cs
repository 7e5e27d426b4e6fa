/*
 * Wraps one integer progress value as a JSON message; unlike most neighbouring models it does not
 * derive from JsonResponse.
 */
namespace EvriLix.Core.Communication.Models
{
    using Newtonsoft.Json;
    using EvriLix.Core.Communication.Enums;

    public class ConversionProgressRequest
    {
        [JsonConstructor]
        public ConversionProgressRequest(int progress)
        {
            Progress = progress;
        }

        public int Progress { get; set; }
    }
}
