/*
 * Reads an activity SQLite database read-only and turns its tables into timestamped text lines.
 * ReadAll opens the connection, sets a busy timeout and loads three lookup maps: known file ids,
 * known node ids and process names. It then collects entries from six readers, each of which
 * formats one table's rows into MergedEntry values and swaps raw ids for names through those maps.
 * Export calls ReadAll with the local time zone, writes a header listing the maps, then writes
 * every entry sorted by its raw ticks. Session markers come from the two known-id tables, with
 * rows that lie close in time merged into one line.
 */
using System.Text;
using Microsoft.Data.Sqlite;
using EvriLix.Logging.LogMerger;
using EvriLix.Shared.Data;

namespace EvriLix.Logging.Database;

internal static class ActivityExporter
{
    /// <summary>
    /// The window is measured from the first entry of a group, not from the previous entry.
    /// </summary>
    private const Int64 SessionMergeWindow = 2_500_000; // 250 ms in ticks

    /// <summary>
    /// Writes the whole export in one pass; all rows are read into memory by ReadAll before the
    /// file is opened.
    /// </summary>
    public static void Export(String dbPath, String outputPath)
    {
        var (meta, entries) = ReadAll(dbPath, TimeZoneInfo.Local);

        // Passing false truncates an existing file, and Encoding.UTF8 makes the writer emit a byte
        // order mark.
        using var writer = new StreamWriter(outputPath, false, Encoding.UTF8);
        // The header shows when the export ran, not when the data was recorded.
        writer.WriteLine($"# Activity export — {DateTime.Now:O}");
        writer.WriteLine();
        WriteHeader(meta, writer);

        // Sorting on the stored UTC ticks rather than the local display time keeps order correct
        // across daylight-saving shifts. OrderBy is stable, so entries with equal ticks keep the
        // reader order from ReadAll.
        foreach (var entry in entries.OrderBy(e => e.Ticks))
            writer.WriteLine(entry.TimestampString + " " + entry.Text);
    }

    /// Returns the source-DB metadata and all entries, unsorted.
    public static (ActivityMetadata meta, List<MergedEntry> entries) ReadAll(String dbPath, TimeZoneInfo displayTz)
    {
        // ReadOnly mode never creates a missing database and never writes to the source.
        using var connection = new SqliteConnection(BuildConnectionString(dbPath));
        connection.Open();

        using var pragma = connection.CreateCommand();
        // Waits up to 5000 ms for another connection's lock instead of failing at once with a busy
        // error.
        pragma.CommandText = "PRAGMA busy_timeout=5000";
        pragma.ExecuteNonQuery();

        // The maps must be loaded before the readers run, because every reader formats its ids
        // through them.
        var processNames = LoadProcessNames(connection);
        var knownIds     = LoadKnownIds(connection);
        var knownNodeIds = LoadKnownNodeIds(connection);
        var meta = new ActivityMetadata(knownIds, knownNodeIds, processNames);

        var entries = new List<MergedEntry>();
        // Each reader is a lazy iterator that uses this connection, so AddRange has to drain it
        // here, before the connection is disposed when ReadAll returns.
        entries.AddRange(ReadCallbacks(connection, processNames, knownIds, displayTz));
        entries.AddRange(ReadRenames(connection, processNames, knownIds, displayTz));
        entries.AddRange(ReadJournal(connection, knownIds, displayTz));
        entries.AddRange(ReadOwnOps(connection, knownIds, displayTz));
        entries.AddRange(ReadRalveRia(connection, knownIds, knownNodeIds, displayTz));
        entries.AddRange(ReadSessionMarkers(connection, displayTz));
        return (meta, entries);
    }

    /// <summary>
    /// Each section appears only when its map has entries, and is followed by a blank line.
    /// </summary>
    private static void WriteHeader(ActivityMetadata meta, StreamWriter writer)
    {
        if (meta.KnownIds.Count > 0)
        {
            writer.WriteLine("# Known FileIds");
            // The name already carries the angle brackets added by LoadKnownIds, and the raw id is
            // shown through the FileId cast.
            foreach (var (fileId, name) in meta.KnownIds)
                writer.WriteLine($"#   {name} = {(FileId)fileId}");
            writer.WriteLine();
        }
        if (meta.KnownNodeIds.Count > 0)
        {
            writer.WriteLine("# Known NodeIds");
            foreach (var (nodeId, name) in meta.KnownNodeIds)
                writer.WriteLine($"#   {name} = {nodeId}");
            writer.WriteLine();
        }
        if (meta.ProcessNames.Count > 0)
        {
            writer.WriteLine("# Processes");
            foreach (var (id, name) in meta.ProcessNames)
                writer.WriteLine($"#   [{id}] = {name}");
            writer.WriteLine();
        }
    }

    private static String BuildConnectionString(String dbPath) =>
        new SqliteConnectionStringBuilder { DataSource = dbPath, Mode = SqliteOpenMode.ReadOnly }.ConnectionString;

    /// <summary>
    /// Names are wrapped as "&lt;name&gt;" so that a named id stands out from raw ids in the text;
    /// if two rows share a file_id, the later row wins.
    /// </summary>
    private static Dictionary<Int64, String> LoadKnownIds(SqliteConnection connection)
    {
        var map = new Dictionary<Int64, String>();
        using var cmd = connection.CreateCommand();
        cmd.CommandText = "SELECT name, file_id FROM known_ids";
        using var r = cmd.ExecuteReader();
        var row = new Row(r);
        while (r.Read()) map[row.GetInt64("file_id")] = "<" + row.GetString("name") + ">";
        return map;
    }

    private static Dictionary<Guid, String> LoadKnownNodeIds(SqliteConnection connection)
    {
        var map = new Dictionary<Guid, String>();
        using var cmd = connection.CreateCommand();
        cmd.CommandText = "SELECT name, node_id FROM known_node_ids";
        using var r = cmd.ExecuteReader();
        var row = new Row(r);
        while (r.Read()) map[new Guid(row.GetBytes("node_id"))] = "<" + row.GetString("name") + ">";
        return map;
    }

    private static Dictionary<Int32, String> LoadProcessNames(SqliteConnection connection)
    {
        var map = new Dictionary<Int32, String>();
        using var cmd = connection.CreateCommand();
        // Process names are stored without brackets, unlike the two id maps.
        cmd.CommandText = "SELECT id, name FROM processes ORDER BY id";
        using var r = cmd.ExecuteReader();
        var row = new Row(r);
        while (r.Read()) map[row.GetInt32("id")] = row.GetString("name");
        return map;
    }

    /// <summary>
    /// Nothing runs until the result is enumerated; the command and reader are disposed when
    /// enumeration ends.
    /// </summary>
    private static IEnumerable<MergedEntry> ReadCallbacks(SqliteConnection c, Dictionary<Int32, String> processNames, Dictionary<Int64, String> knownIds, TimeZoneInfo displayTz)
    {
        using var cmd = c.CreateCommand();
        cmd.CommandText = "SELECT timestamp, type, file_id, process_id, flags FROM callbacks";
        using var r = cmd.ExecuteReader();
        var row = new Row(r);
        while (r.Read())
        {
            var ts   = row.GetInt64("timestamp");
            var dt   = ToDisplayTime(ts, displayTz);
            var type = (ActivityCallbackType)row.GetInt32("type");
            var fid  = row.GetInt64("file_id");
            var pid  = ResolveProcess(row, "process_id", processNames);
            // A null flags column counts as 0, which leaves the flags text out entirely.
            var f    = row.IsNull("flags") ? 0 : row.GetInt32("flags");
            // Only Delete callbacks print flags as DeleteFlags names; other types print the raw
            // number, and 0 prints nothing.
            var flagsStr = f == 0 ? "" : type == ActivityCallbackType.Delete
                ? $" flags={(DeleteCallbackParameters.DeleteFlags)f}"
                : $" flags={f}";
            // The -18 alignment pads the type name to 18 characters so the file= column lines up
            // across kinds.
            var text = $"CALLBACK  {type,-18} file={FormatFileId(fid, knownIds)} process={pid}{flagsStr}";
            yield return new MergedEntry(dt, ts, LineSource.Activity, EntryKind.Callback, text, FileId: fid, Process: pid, Tag: type.ToString());
        }
    }

    private static IEnumerable<MergedEntry> ReadRenames(SqliteConnection c, Dictionary<Int32, String> processNames, Dictionary<Int64, String> knownIds, TimeZoneInfo displayTz)
    {
        using var cmd = c.CreateCommand();
        cmd.CommandText = "SELECT timestamp, type, file_id, source_path, target_path, flags, process_id FROM renames";
        using var r = cmd.ExecuteReader();
        var row = new Row(r);
        while (r.Read())
        {
            var ts   = row.GetInt64("timestamp");
            var dt   = ToDisplayTime(ts, displayTz);
            // Only the value 2 gets the RENAME_DONE label; any other value is shown as RENAME.
            var type = (Byte)row.GetInt32("type");
            var fid  = row.GetInt64("file_id");
            var src  = row.GetString("source_path");
            // A null target path is shown as "?".
            var tgt  = row.IsNull("target_path") ? "?" : row.GetString("target_path");
            var flags = (RenameCallbackParameters.RenameFlags)row.GetInt32("flags");
            var pid  = ResolveProcess(row, "process_id", processNames);
            var label = type == 2 ? "RENAME_DONE" : "RENAME";
            var text = $"CALLBACK  {label,-18} file={FormatFileId(fid, knownIds)} `{src}` -> `{tgt}` flags={flags} process={pid}";
            yield return new MergedEntry(dt, ts, LineSource.Activity, EntryKind.Callback, text, FileId: fid, Process: pid, Tag: label);
        }
    }

    private static IEnumerable<MergedEntry> ReadJournal(SqliteConnection c, Dictionary<Int64, String> knownIds, TimeZoneInfo displayTz)
    {
        using var cmd = c.CreateCommand();
        cmd.CommandText = "SELECT timestamp, tag, file_id, parent_id, changes, attributes FROM journal";
        using var r = cmd.ExecuteReader();
        var row = new Row(r);
        while (r.Read())
        {
            var ts     = row.GetInt64("timestamp");
            var dt     = ToDisplayTime(ts, displayTz);
            var tag    = (JournalTag)row.GetInt32("tag");
            var fid    = row.GetInt64("file_id");
            // A null parent becomes 0, which is then formatted and stored like any other id.
            var parent = row.IsNull("parent_id") ? 0L : row.GetInt64("parent_id");
            var ch     = (FileJournalChangeType)row.GetInt32("changes");
            var attrs  = (FileAttributesEx)row.GetInt32("attributes");
            var text   = $"JOURNAL   {tag,-18} file={FormatFileId(fid, knownIds)} parent={FormatFileId(parent, knownIds)} changes={ch} attrs={attrs}";
            yield return new MergedEntry(dt, ts, LineSource.Activity, EntryKind.Journal, text, FileId: fid, ParentFileId: parent, Tag: tag.ToString());
        }
    }

    private static IEnumerable<MergedEntry> ReadOwnOps(SqliteConnection c, Dictionary<Int64, String> knownIds, TimeZoneInfo displayTz)
    {
        using var cmd = c.CreateCommand();
        cmd.CommandText = "SELECT timestamp, type, file_id FROM own_ops";
        using var r = cmd.ExecuteReader();
        var row = new Row(r);
        while (r.Read())
        {
            var ts   = row.GetInt64("timestamp");
            var dt   = ToDisplayTime(ts, displayTz);
            var type = (OwnOpType)row.GetInt32("type");
            // A null file_id becomes 0; the text still shows the formatted 0, but the entry's
            // FileId is null.
            var fid  = row.IsNull("file_id") ? 0L : row.GetInt64("file_id");
            var text = $"OWN_OP    {type,-18} file={FormatFileId(fid, knownIds)}";
            // A stored file_id of 0 is also reported as null here, the same as a missing one.
            yield return new MergedEntry(dt, ts, LineSource.Activity, EntryKind.OwnOp, text, FileId: fid == 0 ? null : fid, Tag: type.ToString());
        }
    }

    private static IEnumerable<MergedEntry> ReadRalveRia(SqliteConnection c, Dictionary<Int64, String> knownIds, Dictionary<Guid, String> knownNodeIds, TimeZoneInfo displayTz)
    {
        using var cmd = c.CreateCommand();
        cmd.CommandText = "SELECT timestamp, op, file_id, journal_id, node_id, sequence, parent_id, extra FROM ralveria";
        using var r = cmd.ExecuteReader();
        var row = new Row(r);
        while (r.Read())
        {
            var ts   = row.GetInt64("timestamp");
            var dt   = ToDisplayTime(ts, displayTz);
            var op   = (RalveRiaOp)row.GetInt32("op");
            // Each optional part begins with its own leading space or is empty, so absent columns
            // vanish from the text without leaving gaps.
            var fid  = row.IsNull("file_id") ? (Int64?)null : row.GetInt64("file_id");
            var fStr = fid.HasValue ? " file=" + FormatFileId(fid.Value, knownIds) : "";
            var jId  = row.IsNull("journal_id") ? "" : " journal=" + FormatNodeId(new Guid(row.GetBytes("journal_id")), knownNodeIds);
            var nId  = row.IsNull("node_id")    ? "" : " node=" + FormatNodeId(new Guid(row.GetBytes("node_id")), knownNodeIds);
            var seq  = row.IsNull("sequence")   ? "" : $" sequence={row.GetInt64("sequence")}";
            var pId  = row.IsNull("parent_id")  ? "" : " parent-node=" + FormatNodeId(new Guid(row.GetBytes("parent_id")), knownNodeIds);
            // The extra value means something different depending on op; see FormatRalveRiaExtra.
            var xtra = row.IsNull("extra")      ? "" : FormatRalveRiaExtra(op, row.GetInt32("extra"));
            var text = $"RALVERIA    {op,-18}{fStr}{jId}{nId}{seq}{pId}{xtra}";
            yield return new MergedEntry(dt, ts, LineSource.Activity, EntryKind.RalveRia, text, FileId: fid, Tag: op.ToString());
        }
    }

    /// <summary>
    /// Merges the timestamps of known file ids and known node ids into SESSION lines.
    /// </summary>
    private static IEnumerable<MergedEntry> ReadSessionMarkers(SqliteConnection c, TimeZoneInfo displayTz)
    {
        var entries = new List<(Int64 ticks, String label)>();

        using (var cmd = c.CreateCommand())
        {
            cmd.CommandText = "SELECT timestamp, name, file_id FROM known_ids";
            using var r = cmd.ExecuteReader();
            var row = new Row(r);
            while (r.Read()) entries.Add((row.GetInt64("timestamp"), $"{row.GetString("name")}={(FileId)row.GetInt64("file_id")}"));
        }
        using (var cmd = c.CreateCommand())
        {
            cmd.CommandText = "SELECT timestamp, name, node_id FROM known_node_ids";
            using var r = cmd.ExecuteReader();
            var row = new Row(r);
            while (r.Read()) entries.Add((row.GetInt64("timestamp"), $"{row.GetString("name")}={new Guid(row.GetBytes("node_id"))}"));
        }

        // List.Sort is not stable, so labels with equal ticks may come out in either order.
        entries.Sort((a, b) => a.ticks.CompareTo(b.ticks));

        var i = 0;
        while (i < entries.Count)
        {
            var groupEnd = i;
            // A group grows while the next entry is within SessionMergeWindow of the group's first
            // entry. Ticks 0, 2,000,000 and 3,000,000 give two groups: 2,000,000 ≤ 2,500,000
            // joins, but 3,000,000 is too far from 0 even though it is only 1,000,000 after the
            // second.
            while (groupEnd + 1 < entries.Count && entries[groupEnd + 1].ticks - entries[i].ticks <= SessionMergeWindow)
                groupEnd++;

            // The merged line takes the time of the earliest entry in its group.
            var ticks   = entries[i].ticks;
            var dt      = ToDisplayTime(ticks, displayTz);
            var parts   = entries.GetRange(i, groupEnd - i + 1).Select(e => e.label);
            var payload = String.Join(" ", parts);
            var text    = "SESSION   " + payload;
            yield return new MergedEntry(dt, ticks, LineSource.Activity, EntryKind.Session, text);
            // groupEnd is never less than i, so each pass moves forward and the loop ends.
            i = groupEnd + 1;
        }
    }

    /// <summary>
    /// Stored timestamps are UTC DateTime ticks; values outside the DateTime range make the
    /// constructor throw.
    /// </summary>
    private static DateTime ToDisplayTime(Int64 ticks, TimeZoneInfo displayTz) =>
        TimeZoneInfo.ConvertTimeFromUtc(new DateTime(ticks, DateTimeKind.Utc), displayTz);

    /// <summary>
    /// NodesDeleted and NodesUpdated show extra as an enum name, and an undefined value prints as
    /// its number. Other ops show "extra=N" only when the value is nonzero.
    /// </summary>
    private static String FormatRalveRiaExtra(RalveRiaOp op, Int32 value) => op switch
    {
        RalveRiaOp.NodesDeleted       => $" {(DeletionType)value}",
        RalveRiaOp.NodesUpdated       => $" {(ConflictResolutionStrategy)value}",
        _                           => value == 0 ? "" : $" extra={value}"
    };

    /// <summary>
    /// A known id prints as its bracketed name, any other id through FileId's ToString.
    /// </summary>
    private static String FormatFileId(Int64 fileId, Dictionary<Int64, String> knownIds) =>
        knownIds.TryGetValue(fileId, out var name) ? name : ((FileId)fileId).ToString();

    private static String FormatNodeId(Guid nodeId, Dictionary<Guid, String> knownNodeIds) =>
        knownNodeIds.TryGetValue(nodeId, out var name) ? name : nodeId.ToString();

    /// <summary>
    /// A null column gives "?", and a pid missing from the processes table gives, for example,
    /// "pid=42".
    /// </summary>
    private static String ResolveProcess(Row r, String column, Dictionary<Int32, String> processNames)
    {
        if (r.IsNull(column)) return "?";
        var pid = r.GetInt32(column);
        return processNames.TryGetValue(pid, out var name) ? name : $"pid={pid}";
    }

    /// <summary>
    /// Looks up each column by name through GetOrdinal on every access, so the read code does not
    /// depend on the order of columns in the SELECT. A copy of the struct still reads from the same
    /// reader.
    /// </summary>
    private readonly struct Row(SqliteDataReader r)
    {
        public Boolean IsNull(String col)  => r.IsDBNull(r.GetOrdinal(col));
        public Int32   GetInt32(String col) => r.GetInt32(r.GetOrdinal(col));
        public Int64   GetInt64(String col) => r.GetInt64(r.GetOrdinal(col));
        public String  GetString(String col)=> r.GetString(r.GetOrdinal(col));
        /// <summary>
        /// Reads a blob column as a byte array, which the callers then pass to the Guid
        /// constructor.
        /// </summary>
        public Byte[]  GetBytes(String col) => r.GetFieldValue<Byte[]>(r.GetOrdinal(col));
    }
}
