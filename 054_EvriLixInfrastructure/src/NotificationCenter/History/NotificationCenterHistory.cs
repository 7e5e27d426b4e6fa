/*
 * Keeps notification-center message ids in a JSON file, with a cached in-memory list. The list is
 * loaded from the file on first access to History. Each added item is appended to that list, and
 * the whole list is rewritten to the file. Add and lookup log errors instead of throwing. A
 * missing or unreadable file reads as an empty list, and the next add then rewrites the file with
 * only the entries added since.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using EvriLix.Infrastructure.NotificationCenter.Contracts;
using EvriLix.Infrastructure.NotificationCenter.Models;
using EvriLix.Logging.Interfaces;

namespace EvriLix.Infrastructure.NotificationCenter.History;

public class NotificationCenterHistory : INotificationCenterHistory
{
    private readonly IMelranexLogger _logger;
    private readonly string _file;
    private readonly JsonSerializer _serializer;
    private List<NotificationCenterHistoryItem> _history;

    public NotificationCenterHistory(string file, IMelranexLogger logger)
    {
        _file = file;
        _serializer = new JsonSerializer();
        _logger = logger;
    }

    /// <summary>
    /// The first access reads the file. Later accesses return the same list instance, so callers
    /// that change it alter the cache without writing the file.
    /// </summary>
    public List<NotificationCenterHistoryItem> History => _history ?? (_history = Read());

    public void AddNewNotification(NotificationCenterHistoryItem historyItem)
    {
        try
        {
            // The item is appended before writing. If Write fails it logs internally, and the item
            // stays in memory but not on disk.
            History.Add(historyItem);
            Write(History);
        }
        catch (Exception exc)
        {
            _logger.Error("NotificationCenterJsonFile AddNewNotification: failed to work with file", exc);
        }
    }

    public NotificationCenterHistoryItem GetNotificationFromHistory(string messageId)
    {
        try
        {
            // Linear search by exact, case-sensitive message id. Returns null when nothing
            // matches.
            return History.FirstOrDefault(item => item.MessageId == messageId);
        }
        catch (Exception exc)
        {
            _logger.Error("NotificationCenterJsonFile GetNotificationFromHistory: failed to work with file", exc);
            return null;
        }
    }

    private void Write(IEnumerable<NotificationCenterHistoryItem> notifications)
    {
        try
        {
            var directory = Path.GetDirectoryName(_file);
            // The parent folder is created first because File.CreateText throws when the directory
            // does not exist.
            if (!Directory.Exists(directory)) Directory.CreateDirectory(directory);

            // CreateText truncates any existing file, so each write replaces it with the full
            // list.
            using (var sw = File.CreateText(_file))
            {
                _serializer.Serialize(sw, notifications);
            }
        }
        catch (Exception e)
        {
            _logger.Error("NotificationCenterJsonFile: Failed to write to notifications file", e);
        }
    }

    private List<NotificationCenterHistoryItem> Read()
    {
        if (!File.Exists(_file))
            return new List<NotificationCenterHistoryItem>();

        using (var sr = File.OpenText(_file))
        using (var reader = new JsonTextReader(sr))
        {
            try
            {
                // A file containing JSON null deserializes to null, which becomes an empty list.
                return _serializer.Deserialize<List<NotificationCenterHistoryItem>>(reader) ?? new List<NotificationCenterHistoryItem>();
            }
            catch (Exception exc)
            {
                _logger.Error("NotificationCenterJsonFile: Failed to read notifications file", exc);
                return new List<NotificationCenterHistoryItem>();
            }
        }
    }
}
