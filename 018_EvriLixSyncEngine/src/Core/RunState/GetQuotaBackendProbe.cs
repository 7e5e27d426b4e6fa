using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts.V4;
using EvriLix.SyncEngine.Contracts;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.SyncEngine.Core.RunState;

/// <summary>
/// <see cref="IBackendProbe"/> over <see cref="IRalveRiaSessionManager.GetQuota"/>.
/// </summary>
internal sealed class GetQuotaBackendProbe : IBackendProbe
{
	/// <summary>
	/// Hard per-request ceiling within <see cref="TryReachAsync"/>, so a wedged call never
	/// holds the probe ladder.
	/// </summary>
	private static readonly TimeSpan ProbeTimeout = TimeSpan.FromSeconds(10);

	/// <summary>
	/// Collaborator collaborator.
	/// </summary>
	private readonly IRalveRiaSessionManager _sessionManager;

	/// <summary>
	/// Collaborator collaborator.
	/// </summary>
	private readonly ILogger<GetQuotaBackendProbe> _logger;

	/// <summary>
	/// Initializes a new instance of the <see cref="GetQuotaBackendProbe"/> class.
	/// </summary>
	public GetQuotaBackendProbe(IRalveRiaSessionManager sessionManager, ILogger<GetQuotaBackendProbe> logger)
	{
		_sessionManager = sessionManager;
		_logger = logger;
	}

	/// <summary>
	/// <inheritdoc/>
	/// </summary>
	public async ValueTask<bool> TryReachAsync(CancellationToken ct)
	{
		// Linked token: the caller's cancellation and the probe timeout both apply.
		using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
		// The timeout caps each attempt at 10 seconds even when the caller's token never cancels.
		cts.CancelAfter(ProbeTimeout);

		try
		{
			await _sessionManager.GetQuota(cts.Token).ConfigureAwait(false);
			return true;
		}
		catch (Exception ex)
		{
			_logger.LogDebug(ex, "ralveria reachability probe did not succeed");
			return false;
		}
	}
}
