/*
 * Converts the file tree's icons URL in place when it is a legacy "icons/" path, replacing it with
 * a cloud storage object id for the locker. A missing icons entry, a missing URL or a URL that
 * parses as a GUID leaves the tree unchanged. Any other URL throws MalformedUrlException.
 */
using System;
using Microsoft.Extensions.Logging;
using EvriLix.VaultManager.Models.Values;
using EvriLix.Shared.Data;

namespace EvriLix.VaultManager;

internal class TreeIconBlobProcessor : ITreeItemProcessor
{
    private readonly ILogger<TreeIconBlobProcessor> _logger;

    public TreeIconBlobProcessor(ILogger<TreeIconBlobProcessor> logger)
    {
        _logger = logger;
    }

    public void Process(Guid lockerId, DecryptedLockerFileTree fileTree)
    {
        // An empty URL is not null, so it reaches IsLegacyUrl. It fails both the GUID and prefix
        // tests there, and ends in MalformedUrlException.
        if (fileTree.Icons?.Url == null || !IsLegacyUrl(fileTree.Icons.Url))
        {
            return;
        }

        _logger.LogInformation("Legacy URL found for icons, converting.");
        fileTree.Icons.Url = LegacyUrlConverter.ConvertToCloudStorageObjectId(lockerId, fileTree.Icons.Url).ToString();
    }

    private static bool IsLegacyUrl(string url)
    {
        if (Guid.TryParse(url, out _))
        {
            return false;
        }

        if (url.StartsWith("icons/"))
        {
            return true;
        }

        throw new MalformedUrlException($"The icons url `{url}` is malformed.");
    }
}
