/*
 * Repairs each entry of a decrypted locker file tree in place. A negative modification time is
 * replaced with the current Unix time. A legacy "objects/" URL is converted to a cloud storage
 * object id for the locker. URLs that already parse as GUIDs are left alone; any other non-empty
 * URL throws MalformedUrlException, which stops processing of the remaining entries.
 */
using System;
using Microsoft.Extensions.Logging;
using EvriLix.VaultManager.Models.Values;
using EvriLix.Shared.Data;

namespace EvriLix.VaultManager;

internal class TreeFileProcessor : ITreeItemProcessor
{
    private readonly ILogger<TreeIconBlobProcessor> _logger;

    public TreeFileProcessor(ILogger<TreeIconBlobProcessor> logger)
    {
        _logger = logger;
    }

    public void Process(Guid lockerId, DecryptedLockerFileTree fileTree)
    {
        foreach (var file in fileTree.Tree)
        {
            if (file.ModTime < 0)
            {
                UpdateModtime(file);
            }

            // Null or empty URLs are skipped here, so IsLegacyUrl only sees non-empty strings.
            if (!string.IsNullOrEmpty(file.Url) && IsLegacyUrl(file.Url))
            {
                UpdateLegacyUrl(lockerId, file);
            }
        }
    }

    private void UpdateLegacyUrl(Guid lockerId, DecryptedLockerFile file)
    {
        _logger.LogInformation("Legacy URL found for a file, converting.");
        file.Url = LegacyUrlConverter.ConvertToCloudStorageObjectId(lockerId, file.Url!).ToString();
    }

    private void UpdateModtime(DecryptedLockerFile file)
    {
        _logger.LogInformation("Negative modtime detected. Fixing file tree entry.");
        var unixTimestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        // The current time is negative only if the clock reads earlier than 1970. In that case 1
        // is stored, so the entry no longer matches the ModTime < 0 check.
        if (unixTimestamp >= 0)
        {
            _logger.LogInformation("Setting the modtime to current date.");
            file.ModTime = unixTimestamp;
        }
        else
        {
            _logger.LogInformation("Setting the modtime to fallback value.");
            file.ModTime = 1; // 1970-01-01:00.00.01 in Unix time
        }
    }

    /// <summary>
    /// Example: a GUID string returns false, "objects/abc" returns true, and "files/abc" throws.
    /// The GUID test runs first, so an id that is already converted is never rechecked against the
    /// prefix.
    /// </summary>
    private static bool IsLegacyUrl(string url)
    {
        if (Guid.TryParse(url, out _))
        {
            return false;
        }

        if (url.StartsWith("objects/"))
        {
            return true;
        }

        throw new MalformedUrlException($"The file url `{url}` is malformed.");
    }
}
