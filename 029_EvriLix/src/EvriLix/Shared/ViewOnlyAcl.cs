/*
 * Reads, applies and lifts the view-only deny entry on files and folders, addressed by local path
 * or by file id, through AclHelper. Access-denied and I/O exceptions count as transient: they are
 * logged at debug level and reported as null or false, leaving a later ACL pass to retry. Any
 * other exception from ApplyDeny goes to the exception handler as a warning and also gives false.
 * Paths appear in logs only in hashed form, while file ids are logged as they are.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.AccessControl;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.Shared;

[SupportedOSPlatform("windows6.2")]
public sealed class ViewOnlyAcl : IViewOnlyAcl
{
    private readonly ISyncRootPathProvider _pathProvider;
    private readonly IPathHashConverter _pathHashConverter;
    private readonly ILogger<ViewOnlyAcl> _logger;
    private readonly IExceptionHandler<ViewOnlyAcl> _exceptionHandler;

    public ViewOnlyAcl(
        ISyncRootPathProvider pathProvider,
        IPathHashConverter pathHashConverter,
        ILogger<ViewOnlyAcl> logger,
        IExceptionHandler<ViewOnlyAcl> exceptionHandler)
    {
        _pathProvider = pathProvider;
        _pathHashConverter = pathHashConverter;
        _logger = logger;
        _exceptionHandler = exceptionHandler;
    }

    public FileSystemRights? ReadDeniedRights(LocalPath path, bool isDirectory)
    {
        try
        {
            // Only transient exceptions are caught here; any other exception from reading the ACL
            // reaches the caller.
            return AclHelper.ReadViewOnlyDeniedRights(path.ForWin32(), isDirectory);
        }
        catch (Exception ex) when (IsTransient(ex))
        {
            // The item is busy right now. The ACL pass retries.
            _logger.LogDebug(ex, "Could not read the view-only deny on `{Subject}` right now", _pathHashConverter.GetHashedPath(path));
            // Null means the deny could not be read right now, not that no deny exists.
            return null;
        }
    }

    public FileSystemRights DenyRights(bool isDirectory) => AclHelper.ViewOnlyDenyRights(isDirectory);

    public bool ApplyDeny(LocalPath path, bool isDirectory, bool denied)
    {
        try
        {
            // The result is AclHelper's own result; the catches below turn every failure into
            // false.
            return AclHelper.SetViewOnlyDeny(path.ForWin32(), isDirectory, denied);
        }
        catch (Exception ex) when (IsTransient(ex))
        {
            // The item is busy right now. The ACL pass retries.
            LogTransient(ex, _pathHashConverter.GetHashedPath(path), denied);
            // False here means the change did not happen, and the caller cannot tell a transient
            // failure from other failures.
            return false;
        }
        catch (Exception ex)
        {
            var action = denied ? "apply" : "lift";
            _exceptionHandler.HandleAsWarning(ex, $"Could not {action} the view-only deny on `{_pathHashConverter.GetHashedPath(path)}`");
            return false;
        }
    }

    // Access denied or I/O failures are treated as temporary; the next pass tries again.
    private static bool IsTransient(Exception ex) => ex is UnauthorizedAccessException or IOException;

    private void LogTransient(Exception ex, string subject, bool denied)
    {
        var action = denied ? "apply" : "lift";
        _logger.LogDebug(ex,
            "Could not {Action} the view-only deny on `{Subject}` right now; the next pass corrects it",
            action,
            subject);
    }

    /// <summary>
    /// Opens the item by file id with rights to read and write its access control list, sharing
    /// read, write and delete so other users of the item are not blocked. The handle is disposed
    /// when the method returns.
    /// </summary>
    public bool ApplyDeny(FileId fileId, bool isDirectory, bool denied)
    {
        try
        {
            using SafeHandle handle = _pathProvider.OpenHandle(
                fileId,
                DesiredAccess.ReadControl | DesiredAccess.WriteDac,
                FileShare.Read | FileShare.Write | FileShare.Delete,
                true,
                false,
                true,
                false);

            // ReSharper disable once ConvertIfStatementToReturnStatement
            if (!AclHelper.SetViewOnlyDeny(handle, isDirectory, denied))
                return false;

            // Only a change that AclHelper reports as done is logged and returns true.
            _logger.LogDebug("View-only deny {Action} `{FileId}`", denied ? "applied to" : "lifted off", fileId);
            return true;
        }
        catch (Exception ex) when (IsTransient(ex))
        {
            // File ids are logged as they are, unlike paths, which pass through the hash
            // converter.
            LogTransient(ex, fileId.ToString(), denied);
            return false;
        }
        catch (Exception ex)
        {
            var action = denied ? "apply" : "lift";
            _exceptionHandler.HandleAsWarning(ex, $"Could not {action} the view-only deny on `{fileId}`");
            return false;
        }
    }
}
