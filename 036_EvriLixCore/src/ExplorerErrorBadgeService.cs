using ObservableCollections;
using R3;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared;
using EvriLix.Shared.Data;

namespace EvriLix.Core;

/// <summary>
/// Keeps Explorer's error badge matched to the unsyncable-file registry. Adds set the badge, while
/// removals and resolutions clear it.
/// </summary>
internal sealed class ExplorerErrorBadgeService(
	IUnsyncableFileRegistry registry,
	ISyncErrorBadgeWriter badgeWriter,
	ITimeProvidersSource timeProvidersSource,
	ILogger<ExplorerErrorBadgeService> logger,
	IExceptionHandler<ExplorerErrorBadgeService> exceptionHandler
) : IExplorerErrorBadgeService
{
	private bool _started;

	public void Start()
	{
		// Guards against a second subscription, which would apply every badge change twice. The
		// flag is not thread-safe.
		if (this._started)
		{
			return;
		}

		this._started = true;

		// Maintains a file's badge as its state changes.

		// A file becomes unsyncable → add the error badge.
		Observable<(FileId FileId, bool Add)> addObservable = registry.Files
			.ObserveAdd()
			.Select(e => (e.Value.Key, Add: true));

		// A file becomes syncable again → remove the badge.
		Observable<(FileId FileId, bool Add)> removeObservable = registry.Files
			.ObserveRemove()
			.Select(e => (e.Value.Key, Add: false));

		// A file was resolved → remove the badge.
		Observable<(FileId FileId, bool Add)> resolvedObservable = registry.Resolved
			.Select(fileId => (FileId: fileId, Add: false));

		Observable<(FileId FileId, bool Add)> observable = Observable
			.Merge(addObservable, removeObservable, resolvedObservable)
			.ObserveOn(timeProvidersSource.Default);

		observable.SubscribeHandled(this.ApplyBadge, exceptionHandler);
	}

	private void ApplyBadge((FileId FileId, bool Add) request)
	{
		try
		{
			if (request.Add)
			{
				this.SetBadge(request.FileId);
			}
			else
			{
				this.ClearBadge(request.FileId);
			}
		}
		catch (System.Exception ex) when (!request.Add)
		{
			// Failures while clearing are only logged as warnings,
			// so they don't get auto-submitted as bug reports.
			logger.LogWarning(ex, "Could not clear the Explorer error badge on `{FileId}`", request.FileId);
		}
		catch (System.Exception ex)
		{
			exceptionHandler.HandleAsError(
			new ExplorerErrorBadgeException(request.FileId, request.Add, ex));
		}
	}

	private void SetBadge(FileId fileId)
	{
		string? path = this.ResolveShellPath(fileId);

		if (path == null)
		{
			return;
		}

		badgeWriter.SetError(path);
		logger.LogDebug("Explorer error badge set on `{FileId}`", fileId);
	}

	private void ClearBadge(FileId fileId)
	{
		string? path = this.ResolveShellPath(fileId);

		if (path == null)
		{
			return;
		}

		badgeWriter.Clear(path);
		logger.LogDebug("Explorer error badge cleared from `{FileId}`", fileId);
	}

	/// <summary>
	/// Resolves FileId to an Explorer-addressable local path or returns null
	/// when the FileId can't be resolved or the path can't be badged.
	/// </summary>
	private string? ResolveShellPath(FileId fileId)
	{
		// An unresolvable file is skipped quietly, with no badge change.
		string? path = registry.TryResolvePath(fileId);

		if (path == null)
		{
			return null;
		}

		try
		{
			// Paths too long for the Shell can't be badged. Skip — sync is unaffected, only the icon overlay.
			if (LocalPath.Parse(path).IsTooLongForShell)
			{
				logger.LogDebug("Skipping Explorer error badge; path too long for Shell, FileId={FileId}", fileId);
				return null;
			}

			return path;
		}
		catch (ArgumentException)
		{
			logger.LogDebug("Skipping Explorer error badge; path is not a local drive path, FileId={FileId}", fileId);
			return null;
		}
	}
}
