/*
 * Finds which processes hold any of a set of files open by asking the Windows Restart Manager.
 * Each inspection starts its own session and registers the paths. It then reads the process list
 * with a size probe followed by a filled call, and ends the session in a finally block. Any
 * failure is logged at debug level and returns an empty list, so an empty result covers both no
 * holders and a failed check.
 */
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts.FileSystem;
using EvriLix.Shared.Extensions;
using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.System.RestartManager;

namespace EvriLix.Shared.Services.IO;

public class FileLockInspector : IFileLockInspector
{
	private readonly ILogger<FileLockInspector> _logger;

	public FileLockInspector(ILogger<FileLockInspector> logger)
	{
		_logger = logger;
	}

	public IReadOnlyList<FileLockHolder> GetProcessesHoldingFile(string path) => Inspect(new[] { path });

	public IReadOnlyList<FileLockHolder> GetProcessesHoldingAnyOf(IReadOnlyList<string> paths)
	{
		if (paths.Count == 0)
		{
			return Array.Empty<FileLockHolder>();
		}

		// Null and empty paths are dropped, and if none remain no session is started.
		string[] nonEmpty = paths.Where(p => !string.IsNullOrEmpty(p)).ToArray();
		return nonEmpty.Length == 0 ? Array.Empty<FileLockHolder>() : Inspect(nonEmpty);
	}

	private IReadOnlyList<FileLockHolder> Inspect(string[] paths)
	{
		// RmStartSession writes its session key as up to 32 characters plus a terminator.
		Span<char> sessionKey = stackalloc char[33];
		sessionKey.Clear();

		WIN32_ERROR startError = PInvoke.RmStartSession(out uint sessionHandle, sessionKey);
		if (startError != WIN32_ERROR.NO_ERROR)
		{
			_logger.LogDebug("RmStartSession failed with {Error}", Win32Marshal.GetExceptionForWin32Error(startError, ""));
			return Array.Empty<FileLockHolder>();
		}

		try
		{
			WIN32_ERROR regError = PInvoke.RmRegisterResources(sessionHandle, paths, default, default);
			if (regError != WIN32_ERROR.NO_ERROR)
			{
				_logger.LogDebug("RmRegisterResources failed with {Error}", Win32Marshal.GetExceptionForWin32Error(regError, ""));
				return Array.Empty<FileLockHolder>();
			}

			uint count = 0u;
			// The first call passes a zero-length buffer. NO_ERROR then means no process holds the
			// files, and ERROR_MORE_DATA reports how many entries are needed.
			WIN32_ERROR probe = PInvoke.RmGetList(sessionHandle, out uint needed, ref count, default, out uint _);
			if (probe == WIN32_ERROR.NO_ERROR)
			{
				return Array.Empty<FileLockHolder>();
			}
			if (probe != WIN32_ERROR.ERROR_MORE_DATA || needed == 0)
			{
				_logger.LogDebug("RmGetList probe failed with {Error}", Win32Marshal.GetExceptionForWin32Error(probe, ""));
				return Array.Empty<FileLockHolder>();
			}

			count = needed;
			var info = new RM_PROCESS_INFO[(int)count];
			WIN32_ERROR getError = PInvoke.RmGetList(sessionHandle, out needed, ref count, info.AsSpan(), out uint _);
			if (getError != WIN32_ERROR.NO_ERROR)
			{
				_logger.LogDebug("RmGetList failed with {Error}", Win32Marshal.GetExceptionForWin32Error(getError, ""));
				return Array.Empty<FileLockHolder>();
			}

			// count now holds the number of entries actually filled, so Take drops any unused
			// slots.
			return info
				.Take((int)count)
				.Select(i => new FileLockHolder(i.Process.dwProcessId, i.strAppName.ToString()))
				.ToList();
		}
		catch (Exception ex)
		{
			_logger.LogDebug(ex, "Failed to inspect file locks");
			return Array.Empty<FileLockHolder>();
		}
		finally
		{
			_ = PInvoke.RmEndSession(sessionHandle);
		}
	}
}
