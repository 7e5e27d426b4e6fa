using Newtonsoft.Json;

namespace EvriLix.Core.Communication.Models
{
    /// <summary> Container for sync execution metrics. </summary>
    public class SyncMetrics
    {
        /// <summary>
        /// Sync timing figures for each phase, all in milliseconds; the constructor takes them in
        /// discovery, propagation, reconciliation order.
        /// </summary>
        [JsonConstructor]
        public SyncMetrics(int discoveryDuration, int propagationDuration, int reconciliationDuration)
        {
            DiscoveryDuration = discoveryDuration;
            PropagationDuration = propagationDuration;
            ReconciliationDuration = reconciliationDuration;
        }

        /// <summary> Time spent on the discovery part of the sync operation, in milliseconds. </summary>
        public int DiscoveryDuration { get; set; }

        /// <summary> Time spent on the propagation part of the sync operation, in milliseconds. </summary>
        public int PropagationDuration { get; set; }

        /// <summary> Time spent on the reconciliation part of the sync operation, in milliseconds. </summary>
        public int ReconciliationDuration { get; set; }
    }
}
