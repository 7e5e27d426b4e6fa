/*
 * Downloads and decrypts the file content that cloud-filter fetch-data callbacks ask for, and
 * sends it back through the callback replier. PrepareDownload must run first. It drops jobs that
 * have no file node in the tree and sets TreeFile on the rest. It then makes one URL lookup per
 * distinct object and sets DownloadUrl. Download then reads the decrypted stream in order: it
 * discards the bytes before RequiredFileOffset and passes on RequiredLength bytes in chunks of up
 * to BUFFER_SIZE. Failures are recorded on the job and answered with a failure result rather than
 * thrown.
 */
using System.Buffers;
using System.Collections.Immutable;
using Microsoft.Extensions.Logging;
using EvriLix.Encryption.Extensions;
using EvriLix.Encryption.OpenSsl;
using EvriLix.JobsModule.Contracts;
using EvriLix.JobsModule.Models.Jobs;
using EvriLix.Shared.Contracts.AppSettings;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.CloudStorage;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.FileTreeManager;
using EvriLix.Shared.Core.Helpers.Runtime;
using EvriLix.Shared.Data.Enums.CloudFilter;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;
using EvriLix.Shared;

namespace EvriLix.JobsModule.Services.Download;

internal class FileDownloader : IFileDownloader
{
	/// <summary>
	/// The most bytes read per step. The same value sizes the BufferedStream and the pooled
	/// buffers.
	/// </summary>
	private const int BUFFER_SIZE = 16 * 1024;

	private readonly IExceptionHandler<FileDownloader> _exceptionHandler;
	private readonly ILogger<FileDownloader> _logger;
	private readonly IFileTreeManager _treeManager;
	private readonly IFetchDataCallbackReplier _dataReplier;
	private readonly ICloudStorageService _cloudStorageService;
	private readonly IAppSettingsRepository _applicationSettings;
	private readonly DefaultHttpClient _httpClient;
	private readonly ArrayPool<byte> _bufferPool;

	public FileDownloader(
		IExceptionHandler<FileDownloader> exceptionHandler,
		ILogger<FileDownloader> logger,
		IFileTreeManager treeManager,
		IFetchDataCallbackReplier dataReplier,
		ICloudStorageService cloudStorageService,
		IAppSettingsRepository applicationSettings,
		DefaultHttpClient httpClient)
	{
		_exceptionHandler = exceptionHandler;
		_logger = logger;
		_treeManager = treeManager;
		_cloudStorageService = cloudStorageService;
		_dataReplier = dataReplier;
		_applicationSettings = applicationSettings;
		_httpClient = httpClient;
		// Each instance has its own pool, with arrays of up to BUFFER_SIZE bytes and up to 10
		// arrays per bucket. A rented array can be longer than asked for, so the loops work with
		// explicit counts and never use the buffer's Length.
		_bufferPool = ArrayPool<byte>.Create(BUFFER_SIZE, 10);
	}

	public async Task Download(DownloadJob job, CancellationToken token)
	{
		try
		{
			_logger.LogDebug("Starting download for `{JobPath}`", job.Path);

			var file = job.TreeFile;
			// The HTTP body feeds the decryptor, which uses the file's key, IV and tag, and the
			// decryptor feeds a buffered reader. await using disposes these streams in reverse
			// order.
			await using Stream downloadStream = await _httpClient.GetStreamAsync(job.DownloadUrl, token);
			await using var cryptoStream = OpenSslAesStream.GetDecryptor(
				downloadStream,
				mode: System.Security.Cryptography.CryptoStreamMode.Read,
				file.Key,
				file.IV,
				file.Tag
			);
			await using var stream = new BufferedStream(cryptoStream, BUFFER_SIZE);

			await ResetOffsetIfNeeded(job, stream, token);

			await DownloadFile(job, stream, token);

			_logger.LogDebug("Data callback finished for `{JobPath}`", job.Path);
		}
		catch (Exception e)
		{
			// Nothing is rethrown, so Download itself never throws. An early end of stream from
			// ReadExactlyAsync, a cancellation or a decryption error is recorded on the job, and
			// its status comes from the exception.
			job.Failure = e;
			_exceptionHandler.HandleAsWarning(e, "Data callback handler failed");
			_dataReplier.SendFailureResultForFetchData(e.StatusFrom(), job.CallbackInfo, job.RequiredLength, job.RequiredFileOffset);
		}
	}

	private async Task ResetOffsetIfNeeded(DownloadJob job, Stream stream, CancellationToken token)
	{
		if (job.RequiredFileOffset == 0)
			return;

		long readBytes = 0;
		long remainingOffset = job.RequiredFileOffset;

		var discardBuffer = _bufferPool.Rent(BUFFER_SIZE);
		try
		{
			// Bytes before the offset must be decrypted in order, so they are read and thrown
			// away. An offset of 20000 reads 16384 bytes, then 3616. Progress is reported against
			// offset plus length.
			while (remainingOffset > 0)
			{
				var readCount = (int)Math.Min(remainingOffset, BUFFER_SIZE);
				await stream.ReadExactlyAsync(discardBuffer, 0, readCount, token);
				readBytes += readCount;
				_dataReplier.FetchDataReportProgress(readBytes, job.RequiredFileOffset + job.RequiredLength, job.CallbackInfo);
				job.DownloadProgress.OnNext(CalculateProgress(readBytes, job.Size));
				remainingOffset -= readCount;
			}
		}
		finally
		{
			// clearArray wipes the decrypted bytes before the buffer goes back to the pool.
			_bufferPool.Return(discardBuffer, clearArray: true);
		}
	}

	private async Task DownloadFile(DownloadJob job, Stream stream, CancellationToken token)
	{
		long writtenBytes = 0;
		long remainingBytes = job.RequiredLength;

		// When RequiredLength is 0, size is 0 and the loop never runs. A length of 40000 is read
		// as 16384, 16384 and 7232 bytes.
		int size = (int)Math.Min(BUFFER_SIZE, remainingBytes);
		var buffer = _bufferPool.Rent(size);
		try
		{
			while (remainingBytes > 0)
			{
				await stream.ReadExactlyAsync(buffer, 0, size, token);

				remainingBytes -= size;

				// Each chunk is sent with its absolute file offset. writtenBytes is advanced only
				// afterwards, so the chunk's own start offset is the one passed.
				_dataReplier.FetchData(buffer, size, job.RequiredFileOffset + writtenBytes, job.CallbackInfo);

				writtenBytes += size;

				// The replier gets no progress report after the last chunk. DownloadProgress still
				// gets the fraction of job.Size after every chunk.
				if (remainingBytes > 0)
				{
					_dataReplier.FetchDataReportProgress(
						job.RequiredFileOffset + writtenBytes,
						job.RequiredFileOffset + job.RequiredLength,
						job.CallbackInfo
					);
				}

				job.DownloadProgress.OnNext(CalculateProgress(job.RequiredFileOffset + writtenBytes, job.Size));

				size = (int)Math.Min(BUFFER_SIZE, remainingBytes);
			}
		}
		finally
		{
			_bufferPool.Return(buffer, clearArray: true);
		}
	}

	private static double CalculateProgress(long current, long total)
	{
		return (double)current / total;
	}

	public async Task<DownloadJob[]> PrepareDownload(DownloadJob[] jobs, CancellationToken token)
	{
		if (jobs.Length == 0)
			return jobs;

		// SplitJobs has already sent failure results for the jobs it drops.
		var (failedJobs, successJobs) = SplitJobs(jobs);

		if (successJobs.Length == 0)
			return failedJobs;

		try
		{
			// Jobs are grouped by object URL so that jobs for the same object share one lookup.
			// The group keys are the ids sent to the storage service.
			var jobsWithFiles = successJobs.GroupBy(file => file.TreeFile.Url)
				.ToImmutableDictionary(k => k.Key, k => k.ToArray());
			var objectIds = jobsWithFiles.Keys.ToArray();

			string formattedObjectIds = string.Join(", ", successJobs.Select(j => j.FileId));
			string objIdsAsString = string.Join(", ", objectIds);
			_logger.LogInformation("Fetching urls for files: ({FormattedObjectIds}). Object ids: ({})", formattedObjectIds, objIdsAsString);

			FileDownloadUrl[] items = await _cloudStorageService.GetUrlsForFilesDownload(objectIds, token);

			foreach (FileDownloadUrl item in items)
			{
				// Indexing throws KeyNotFoundException for an ObjectId that was not requested,
				// which leads to the catch below. A job whose object is missing from items keeps
				// its DownloadUrl unchanged.
				foreach (DownloadJob jobWithFile in jobsWithFiles[item.ObjectId])
				{
					jobWithFile.DownloadUrl = item.Url;
					_dataReplier.FetchDataReportProgress(0, jobWithFile.RequiredFileOffset + jobWithFile.RequiredLength, jobWithFile.CallbackInfo);
				}
			}

			// Successful jobs come first and failed ones last, each with Failure set.
			return [.. successJobs, .. failedJobs];
		}
		catch (Exception ex)
		{
			// Every remaining job is marked failed, even one that was already given a URL before
			// the error.
			_exceptionHandler.HandleAsWarning(ex);
			return [.. successJobs.Select(j =>
			{
				HandleJobFailure(j, ex);
				return j;
			}), .. failedJobs];
		}
	}

	private (DownloadJob[] failedJobs, DownloadJob[] successJobs) SplitJobs(DownloadJob[] jobs)
	{
		var failedJobs = new List<DownloadJob>();
		var successJobs = new List<DownloadJob>();

		foreach (DownloadJob job in jobs)
		{
			if (!_treeManager.FileTreeNodes.TryGetValue(job.FileId, out FileTreeNode? treeNode))
			{
				HandleJobFailure(job, new MissingTreeNodeException());
				failedJobs.Add(job);
				continue;
			}

			if (treeNode is not FileTreeFile fileTreeNode)
			{
				HandleJobFailure(job, new InvalidTreeNodeTypeException());
				failedJobs.Add(job);
				continue;
			}

			job.TreeFile = fileTreeNode;
			successJobs.Add(job);
		}

		return (failedJobs.ToArray(), successJobs.ToArray());
	}

	private void HandleJobFailure(DownloadJob job, Exception exception)
	{
		job.Failure = exception;
		// Sends the fixed status STATUS_CLOUD_FILE_UNSUCCESSFUL for the requested range, while
		// Download takes its status from the exception.
		_dataReplier.SendFailureResultForFetchData(CfOperationStatus.STATUS_CLOUD_FILE_UNSUCCESSFUL, job.CallbackInfo, job.RequiredLength, job.RequiredFileOffset);
	}
}
