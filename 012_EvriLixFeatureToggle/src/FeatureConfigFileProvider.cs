/*
 * Supplies feature config file text by downloading it through the resiliency handler. The file
 * name is appended to a fixed CDN folder path. A failed Result is logged, if a logger exists, and
 * becomes an empty string.
 */
using System.Threading;
using System.Threading.Tasks;
using FeatureConfig.Core.Interfaces;
using EvriLix.FeatureToggle.Resiliency;
using EvriLix.Logging;
using EvriLix.Logging.Interfaces;

namespace EvriLix.FeatureToggle
{
    public class FeatureConfigFileProvider : IFileProvider
    {
        private readonly IResiliencyHandler _resiliencyHandler;
        private readonly IMelranexLogger? _logger = MelranexLoggerInitializer.GetInstance();

        public FeatureConfigFileProvider(IResiliencyHandler resiliencyHandler)
        {
            _resiliencyHandler = resiliencyHandler;
        }

        public async Task<string> GetAsync(string fileName, CancellationToken ct)
        {
            // Only the path of this address is kept, because the handler swaps in a host, port and
            // scheme chosen for each attempt.
            var result = await _resiliencyHandler.GetAsync(string.Format("https://downloads.cdn.example/apps/windows/app/FeatureConfigs/{0}", fileName), ct);
            if (result.Success)
            {
                return result.Value;
            }

            _logger?.Error($"Failed getting feature config file: {result.Error}");
            return string.Empty;
        }
    }
}
