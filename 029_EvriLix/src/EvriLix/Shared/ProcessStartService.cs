/*
 * Starts external processes in two ways. StartProcessOrThrow passes Process.Start through
 * unchanged, exceptions included. StartProcess catches Win32Exception, InvalidOperationException
 * and FileNotFoundException, logs them as warnings, and returns null. The string overload turns on
 * shell execution, so a document or URL opens with its associated program.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;

namespace EvriLix.Shared;

public class ProcessStartService : IProcessStartService
{
    private readonly ILogger<ProcessStartService> _logger;

    public ProcessStartService(ILogger<ProcessStartService> logger)
    {
        _logger = logger;
    }

    public Process? StartProcess(string fileName) => StartProcess(new ProcessStartInfo { UseShellExecute = true, FileName = fileName });

    public Process? StartProcessOrThrow(ProcessStartInfo info) => Process.Start(info);

    public Process? StartProcess(ProcessStartInfo info)
    {
        try
        {
            return StartProcessOrThrow(info);
        }
        catch (Win32Exception e)
        {
            _logger.LogWarning(e, "Windows would not start `{FileName}`", info.FileName);
        }
        catch (InvalidOperationException e)
        {
            _logger.LogWarning(e, "Windows would not start `{FileName}`", info.FileName);
        }
        catch (FileNotFoundException e)
        {
            _logger.LogWarning(e, "Windows would not start `{FileName}`", info.FileName);
        }

        // Callers get null both here, on a caught failure, and when Process.Start itself starts no
        // new process.
        return null;
    }
}
