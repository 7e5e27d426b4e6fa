/*
 * Finds which processes have a file open, by two routes. Paths go through a Windows Restart
 * Manager session that registers the files and lists the processes using them. An already open
 * handle is queried directly with NtQueryInformationFile for the ids of processes using it, and
 * ResolveHolders turns those ids into names. Each route catches failures, logs them at debug level
 * and returns an empty list instead of throwing, so an empty result can mean either no holders or
 * a failed query.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.System.RestartManager;
using Windows.Wdk.Storage.FileSystem;
using Windows.Wdk.System.SystemServices;
using Windows.Win32.System.IO;
using static Windows.Win32.PInvoke;
using static Windows.Wdk.PInvoke;

namespace EvriLix.Shared;

/// <summary>
/// Inspects files for processes holding a lock.
/// </summary>
public class FileLockInspector : EvriLix.Shared.Contracts.IFileLockInspector
{
    private readonly ILogger<FileLockInspector> _logger;

    /// <summary>
    /// Constructs the <see cref="FileLockInspector"/>
    /// </summary>
    /// <param name="logger">Logger instance</param>
    public FileLockInspector(ILogger<FileLockInspector> logger)
    {
        _logger = logger;
    }

    /// <inheritdoc/>
    public IReadOnlyList<EvriLix.Shared.Contracts.FileLockHolder> GetProcessesHoldingFile(string path)
    {
        // A single path takes the same Restart Manager route as a batch, wrapped in a one-element
        // array.
        return Inspect([path]);
    }

    /// <inheritdoc/>
    public unsafe IReadOnlyList<EvriLix.Shared.Contracts.FileLockHolder> GetProcessesHoldingFile(SafeHandle fileHandle)
    {
        bool needsDangerousRelease = false;
        try
        {
            // Pins the handle so it cannot be released while the native call uses its raw value;
            // the flag is set only if the pin succeeded, so the finally block releases only what
            // was taken.
            fileHandle.DangerousAddRef(ref needsDangerousRelease);

            // start at 4k and work to a 1MB cap
            for (int bufferSize = 4096; bufferSize <= 1_048_576; bufferSize *= 2)
            {
                // Each attempt gets a fresh buffer, sized 4096, 8192 and so on up to 1048576,
                // which is nine attempts; if even the last is too small, the loop ends and an
                // empty list is returned.
                nint buffer = Marshal.AllocHGlobal(bufferSize);
                try
                {
                    IO_STATUS_BLOCK ioStatusBlock;
                    var status = NtQueryInformationFile(
                        new(fileHandle.DangerousGetHandle()),
                        &ioStatusBlock,
                        buffer.ToPointer(),
                        (uint)bufferSize,
                        FILE_INFORMATION_CLASS.FileProcessIdsUsingFileInformation);

                    switch ((uint)status)
                    {
                        // buffer too small - retry with doubled size
                        case StatusOptions.STATUS_BUFFER_OVERFLOW:
                        // Both "buffer too small" statuses leave the switch, the finally frees
                        // this buffer, and the loop retries with twice the size.
                        case StatusOptions.STATUS_INFO_LENGTH_MISMATCH:
                            break;
                        default:
                        {
                            // Any other failure ends the search at once instead of trying a bigger
                            // buffer.
                            if (!StatusOptions.NT_SUCCESS((uint)status))
                            {
                                _logger.LogDebug(
                                    "NtQueryInformationFile(FileProcessIdsUsingFileInformation) failed with 0x{Status:X8}",
                                    (uint)status);
                                return [];
                            }

                            // The holders are read here, before the finally frees the buffer that
                            // this pointer points into.
                            return ResolveHolders((FILE_PROCESS_IDS_USING_FILE_INFORMATION*)buffer);
                        }
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }
            return [];
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "Failed to query processes holding the file handle");
            return [];
        }
        finally
        {
            if (needsDangerousRelease)
            {
                fileHandle.DangerousRelease();
            }
        }
    }


    /// <summary>
    /// Walks the pid list the kernel filled in, drops the current process and any process that has
    /// already exited, and looks up the name of each remaining one.
    /// </summary>
    private static unsafe IReadOnlyList<EvriLix.Shared.Contracts.FileLockHolder> ResolveHolders(FILE_PROCESS_IDS_USING_FILE_INFORMATION* info)
    {
        nuint selfPid = (nuint)Environment.ProcessId;
        List<EvriLix.Shared.Contracts.FileLockHolder> holders = new();
        for (int i = 0; i < info->NumberOfProcessIdsInList; i++)
        {
            nuint pid = info->ProcessIdList[i];
            // The handle being queried is open in this process, so its own pid is skipped.
            if (pid == selfPid) continue;
            try
            {
                // A process can exit between the query and this lookup; GetProcessById then throws
                // ArgumentException, which is caught below so the pid is simply left out.
                using var p = Process.GetProcessById((int)pid);
                holders.Add(new EvriLix.Shared.Contracts.FileLockHolder((uint)pid, p.ProcessName));
            }
            catch (ArgumentException) { /* process gone */ }
        }
        return holders;
    }

    /// <inheritdoc/>
    public IReadOnlyList<EvriLix.Shared.Contracts.FileLockHolder> GetProcessesHoldingAnyOf(
        IReadOnlyList<string> paths)
    {
        // Empty input returns before any Restart Manager session is started.
        if (paths.Count == 0)
        {
            return [];
        }

        // Null and empty paths are dropped; if none remain, no session is started either.
        var targets = paths.Where(p => !string.IsNullOrEmpty(p)).ToArray();
        if (targets.Length == 0)
        {
            return [];
        }

        return Inspect(targets);
    }

    private IReadOnlyList<EvriLix.Shared.Contracts.FileLockHolder> Inspect(string[] paths)
    {
        // Receives the session key written by RmStartSession; the key is not used afterwards.
        Span<char> sessionKey = stackalloc char[33];
        sessionKey.Clear();

        WIN32_ERROR startResult = RmStartSession(out uint session, sessionKey);
        if (startResult != WIN32_ERROR.ERROR_SUCCESS)
        {
            _logger.LogDebug("RmStartSession failed with {Error}", Win32Marshal.GetExceptionForWin32Error(startResult, ""));
            return [];
        }

        try
        {
            // Registers only files; the two defaults leave out applications and services.
            WIN32_ERROR registerResult = RmRegisterResources(session, paths, default, default);
            if (registerResult != WIN32_ERROR.ERROR_SUCCESS)
            {
                _logger.LogDebug("RmRegisterResources failed with {Error}",  Win32Marshal.GetExceptionForWin32Error(registerResult, ""));
                return [];
            }

            uint totalProcInfoNeeded;
            uint processCount = 0;
            // Probe call with an empty array: success means nothing holds the files, while
            // ERROR_MORE_DATA reports in totalProcInfoNeeded how many entries are needed.
            WIN32_ERROR listResult = RmGetList(session, out totalProcInfoNeeded, ref processCount, Span<RM_PROCESS_INFO>.Empty, out _);
            if (listResult == WIN32_ERROR.ERROR_SUCCESS)
            {
                return [];
            }


            if (listResult != WIN32_ERROR.ERROR_MORE_DATA || totalProcInfoNeeded == 0)
            {
                _logger.LogDebug("RmGetList probe failed with {Error}", Win32Marshal.GetExceptionForWin32Error(listResult, ""));
                return [];
            }

            // processCount is set to the array length because RmGetList reads it as the capacity
            // and writes back how many entries it filled.
            var procInfo = new RM_PROCESS_INFO[processCount = totalProcInfoNeeded];
            // If more processes take hold of the files between the probe and this call, the call
            // does not succeed and an empty list is returned.
            listResult = RmGetList(session, out totalProcInfoNeeded, ref processCount, procInfo, out _);
            if (listResult != WIN32_ERROR.ERROR_SUCCESS)
            {
                _logger.LogDebug("RmGetList failed with {Error}", Win32Marshal.GetExceptionForWin32Error(listResult, ""));
                return [];
            }

            // Only the filled entries are kept, each mapped to its pid and Restart Manager's
            // application name; unlike the handle route, the current process is not filtered out.
            return procInfo.Take((int)processCount)
                .Select(i => new EvriLix.Shared.Contracts.FileLockHolder(i.Process.dwProcessId, i.strAppName.ToString()))
                .ToList();
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "Failed to inspect file locks");
            return [];
        }
        finally
        {
            // Runs after every successful start, including early returns and exceptions, so the
            // session is always ended; its result is ignored.
            _ = RmEndSession(session);
        }
    }
}
