/*
 * Maps process image names to ids in a SQLite processes table. An in-memory dictionary lets
 * repeated lookups skip the database. Load primes the cache from existing rows; Resolve inserts
 * unknown names and caches the id it gets back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Data.Sqlite;

namespace EvriLix.Logging;

internal sealed class ProcessCache {
    /// <summary>
    /// Keys compare case-insensitively, so "App.exe" and "app.exe" share one id.
    /// </summary>
    private readonly Dictionary<string, int> _cache = new(StringComparer.OrdinalIgnoreCase);

    public void Clear() {
        _cache.Clear();
    }

    public void Load(SqliteConnection connection) {
        using SqliteCommand cmd = connection.CreateCommand();
        cmd.CommandText = "SELECT id, name FROM processes";
        using SqliteDataReader reader = cmd.ExecuteReader();
        while (reader.Read())
            _cache[reader.GetString(1)] = reader.GetInt32(0);
    }

    public int? Resolve(string? processImage, SqliteConnection connection) {
        if (processImage is null) return null;

        // Only the file name is stored: "C:\x\app.exe" becomes "app.exe".
        string baseName = Path.GetFileName(processImage);
        if (_cache.TryGetValue(baseName, out int cachedId))
            return cachedId;

        using SqliteCommand cmd = connection.CreateCommand();
        // INSERT OR IGNORE leaves an existing row alone, so the SELECT returns its id either way.
        cmd.CommandText = "INSERT OR IGNORE INTO processes (name) VALUES ($name); SELECT id FROM processes WHERE name = $name";
        cmd.Parameters.AddWithValue("$name", baseName);
        int id = Convert.ToInt32(cmd.ExecuteScalar());
        _cache[baseName] = id;
        return id;
    }
}
