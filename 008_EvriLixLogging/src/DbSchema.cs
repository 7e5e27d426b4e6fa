namespace EvriLix.Logging;

/// <summary>
/// SQL that ActivityDatabase runs on any of its event tables. Table names are the writer's own
/// constants, never outside input.
/// </summary>
internal static class DbSchema
{
    /// <summary>
    /// Rows kept per table by a trim: the newest ones, by insertion order.
    /// </summary>
    internal const int MAX_ROWS_PER_TABLE = 100000;

    internal static string CountTable(string tableName) => $"SELECT COUNT(*) FROM {tableName}";

    internal static string TrimTable(string tableName) =>
        $"DELETE FROM {tableName} WHERE rowid NOT IN (SELECT rowid FROM {tableName} ORDER BY rowid DESC LIMIT {MAX_ROWS_PER_TABLE})";
}
