/*
 * Records file-system and internal activity events in a local SQLite database, using a single
 * background writer. The public Log and Set methods run on the callers' threads. Each one rents a
 * pooled event object, stamps it with UTC ticks and offers it to a bounded channel of 10,000
 * entries that drops its oldest entry when full. Start launches WriterLoop, which opens the
 * database and drains the channel in batches of up to 500 events, writing each batch in one
 * transaction and then returning the events to the pool. After every 5,000 events it trims large
 * tables. ExportToFile works with the writer through a queue of pending exports and a queued clear
 * event, so the export sees the events still queued before it and the tables are emptied only
 * after a successful export. Dispose completes the channel, waits up to five seconds for it to
 * drain, then cancels and releases the connection and commands.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using EvriLix.Logging.Database;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.Logging;

/// <summary>
/// Nothing reaches the database until Start has run. Before that, events only fill the channel and
/// the oldest are evicted once 10,000 are queued.
/// </summary>
public sealed class ActivityDatabase : IActivityLog, IDisposable, EvriLix.Shared.Contracts.Logging.IActivityLog
{
    /// <summary>
    /// Upper bound on events per transaction, and also the initial capacity of the reusable batch
    /// list.
    /// </summary>
    private const int BatchSize = 500;
    /// <summary>
    /// Counted in events taken from the channel, clear events included, not in rows. With full
    /// batches of 500, a trim runs after every tenth batch.
    /// </summary>
    private const int TrimEveryNEvents = 5000;

    /// <summary>
    /// Many caller threads write into this channel, and only WriterLoop reads from it, which
    /// matches SingleReader.
    /// </summary>
    private readonly Channel<DbEvent> _channel;
    private readonly ProcessCache _processCache;
    private readonly IPathHashConverter _pathHashConverter;
    private readonly ILogger<ActivityDatabase> _logger;
    private readonly string _dbPath;
    private readonly CancellationTokenSource _cts;
    /// <summary>
    /// Stays null until Start runs. ExportToFile and Dispose both check for null and then skip
    /// waiting on the writer.
    /// </summary>
    private Task _writerTask;

    // SQLite connection — owned by writer task only
    private SqliteConnection _connection;
    /// <summary>
    /// Prepared once and reused for every row: each Insert method overwrites the parameter values,
    /// and WriteBatch rebinds the commands to each new transaction.
    /// </summary>
    private SqliteCommand _insertCallbackCmd;
    private SqliteCommand _insertRenameCmd;
    private SqliteCommand _insertJournalCmd;
    private SqliteCommand _insertOwnOpCmd;
    private SqliteCommand _insertRalveRiaCmd;

    /// <summary>
    /// Events are rented on caller threads and returned on the writer task, either after their
    /// batch or when WriterLoop discards a skipped clear.
    /// </summary>
    private readonly EventPool _pool = new();
    /// <summary>
    /// Reused across iterations and touched only by the writer task. WriteBatch reads the batch
    /// WriterLoop has just filled.
    /// </summary>
    private readonly List<DbEvent> _batch = new(BatchSize);
    /// <summary>
    /// Filled by ExportToFile and drained either by ExportPending on the writer task or by
    /// OnEventDropped. Each completion source receives true only when the writer exported to that
    /// path.
    /// </summary>
    private readonly ConcurrentQueue<(string Path, TaskCompletionSource<bool> Done)> _pendingExports = new();

    public ActivityDatabase(IPathHashConverter pathHashConverter, ILogger<ActivityDatabase> logger)
    {
        _pathHashConverter = pathHashConverter;
        _logger = logger;
        _dbPath = LoggingConstants.ACTIVITY_DB_PATH;
        _processCache = new ProcessCache();
        _cts = new CancellationTokenSource();
        // When the channel is full, a new write evicts the oldest queued event and passes it to
        // OnEventDropped.
        _channel = Channel.CreateBounded<DbEvent>(new BoundedChannelOptions(10_000)
        {
            // Diagnostic log: drop oldest when full rather than blocking the caller
            FullMode     = BoundedChannelFullMode.DropOldest,
            SingleReader = true,
        }, OnEventDropped);
    }

    public void Start()
    {
        // The loop runs on the thread pool, so Start returns at once. Later failures surface only
        // as a logged warning inside WriterLoop.
        _writerTask = Task.Run(() => WriterLoop(_cts.Token));
    }

    // --- IActivityLog ---

    public void LogCallback(ActivityCallbackType type, FileId fileId, string processName, int flags = 0)
    {
        // The result of TryWrite is ignored. With DropOldest it fails only once Dispose has
        // completed the writer, and then the event is simply not queued.
        _ = _channel.Writer.TryWrite(_pool.RentCallback().Init(GetTimestamp(), type, (long)fileId, processName, flags));
    }

    public void LogRename(FileId fileId, string sourcePath, string targetPath, RenameCallbackParameters.RenameFlags flags, string processName)
    {
        // A metadata rename keeps its rename flags as an int. The paths are hashed later, on the
        // writer task, not here.
        _ = _channel.Writer.TryWrite(_pool.RentRename().Init(GetTimestamp(), RenameType.Metadata, (long)fileId, sourcePath, targetPath, (int)flags, processName));
    }

    public void LogRenameCompletion(FileId fileId, string sourcePath, string currentPath, string processName)
    {
        // A completion row reuses the renames table, putting the current path in the target column
        // and 0 in flags.
        _ = _channel.Writer.TryWrite(_pool.RentRename().Init(GetTimestamp(), RenameType.Completion, (long)fileId, sourcePath, currentPath, 0, processName));
    }

    public void LogJournalChange(FileId fileId, FileId parentId, FileJournalChangeType changes, FileAttributesEx attrs)
    {
        // The tag is derived on the caller's thread from the raw change and attribute flags, and
        // is stored next to them.
        var tag = ClassifyTag(changes, attrs);
        _ = _channel.Writer.TryWrite(_pool.RentJournal().Init(GetTimestamp(), (long)fileId, (long)parentId, (int)changes, (int)attrs, tag));
    }

    public void LogOwnOp(OwnOpType type, FileId fileId)
    {
        _ = _channel.Writer.TryWrite(_pool.RentOwnOp().Init(GetTimestamp(), type, (long)fileId));
    }

    public void LogRalveRiaOp(
        RalveRiaOp op,
        Guid journalId,
        long? sequence = null,
        Guid? nodeId = null,
        Guid? parentId = null,
        FileId fileId = default,
        long? extra = null)
    {
        // Guids become 16-byte arrays for the BLOB columns, and absent optional ids stay null so
        // they are stored as NULL. The file id is cast to long, and InsertRalveRia stores a value
        // of 0 as NULL.
        _ = _channel.Writer.TryWrite(_pool.RentRalveRia().Init(
            GetTimestamp(),
            op,
            journalId.ToByteArray(),
            nodeId?.ToByteArray(),
            sequence,
            parentId?.ToByteArray(),
            (long)fileId,
            extra));
    }

    public void SetKnownFileId(string name, FileId fileId)
    {
        // The name is the table's primary key, so a later call with the same name replaces the
        // earlier row when its batch commits.
        _ = _channel.Writer.TryWrite(_pool.RentKnownId().Init(GetTimestamp(), name, (long)fileId));
    }

    public void SetKnownNodeId(string name, Guid nodeId)
    {
        _ = _channel.Writer.TryWrite(_pool.RentKnownNodeId().Init(GetTimestamp(), name, nodeId.ToByteArray()));
    }

    /// <summary>
    /// Blocks the caller until the writer has exported or has exited, then returns the output path.
    /// The path is returned even when the export failed, which is only logged.
    /// </summary>
    public string ExportToFile()
    {
        // Export into the logs directory.
        var fileName = $"activity-{DateTime.Now:yyyy-MM-dd-HHmmss}.log";
        var outputPath = Path.Combine(AppConstants.LOGS_DIRECTORY_PATH, fileName);

        try
        {
            // With no database file yet, only a placeholder file is written. No clear is queued,
            // so nothing waits on the writer.
            if (!File.Exists(_dbPath))
            {
                File.WriteAllText(outputPath, "# Activity export — no data yet (database not created)\r\n");
                return outputPath;
            }

            // Export and clear are queued behind the events logged so far and run on the writer's
            // task, so those events are written, exported and only then cleared.
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            // The entry is queued before the clear event, so it is already present when the writer
            // reaches that clear and calls ExportPending.
            _pendingExports.Enqueue((outputPath, done));
            _ = _channel.Writer.TryWrite(_pool.RentTruncate().Init(GetTimestamp()));
            // WaitAny also returns if the writer task has ended, for example after a failed open,
            // so the caller is not left waiting on a completion that never comes.
            if (_writerTask is { } writerTask)
            {
                Task.WaitAny(done.Task, writerTask);
            }

            // Without a running writer, or when the queued clear was dropped, the file is exported
            // as it stands.
            if (!done.Task.IsCompleted || !done.Task.Result)
            {
                // Reached when the writer never completed this entry, or completed it with false
                // because the export failed, nothing was exported, or the clear was evicted. The
                // file is then read directly in whatever state it is.
                ActivityExporter.Export(_dbPath, outputPath);
            }
        }
        catch (Exception ex)
        {
            // The path is logged only in hashed form, matching how paths are kept out of the
            // database.
            _logger.LogWarning(ex, "Activity export to `{Path}` failed", _pathHashConverter.GetHashedPath(outputPath));
        }

        return outputPath;
    }

    public void Dispose()
    {
        // After completion, WaitToReadAsync yields the remaining items and then returns false, so
        // WriterLoop leaves its loop normally once the queue is drained.
        _channel.Writer.TryComplete();

        // Give the writer a bounded window to drain whatever is still queued before
        // closing the connection below. Without this, recent events are silently
        // lost on shutdown. Bounded so a hung writer can never stall the host.
        var drained = true;
        try
        {
            // Wait returns false on timeout. A writer that was never started counts as drained.
            drained = _writerTask?.Wait(ShutdownTimeout) ?? true;
        }
        catch
        {
            // A faulted writer will also miss its final drain; proceed to shut down.
        }

        if (!drained)
        {
            _logger.LogWarning(
                "Activity DB writer did not drain within {Timeout}s on shutdown",
                ShutdownTimeout.TotalSeconds);
        }

        // Cancelling wakes a writer still blocked in WaitToReadAsync, and WriterLoop treats the
        // resulting OperationCanceledException as a normal exit.
        _cts.Cancel();

        // The prepared commands are disposed before the connection that created them.
        _insertCallbackCmd?.Dispose();
        _insertRenameCmd?.Dispose();
        _insertJournalCmd?.Dispose();
        _insertOwnOpCmd?.Dispose();
        _insertRalveRiaCmd?.Dispose();
        _connection?.Dispose();
        _cts.Dispose();
    }

    private async Task WriterLoop(CancellationToken ct)
    {
        try
        {
            // Opening happens inside the try, so a failure to open is logged as a warning and the
            // loop never starts. The channel then fills and drops events.
            OpenDatabase();

            var writtenSinceTrim = 0;

            // Returns false only once the channel is completed and empty, so every event still
            // queued at Dispose gets its chance to be written.
            while (await _channel.Reader.WaitToReadAsync(ct).ConfigureAwait(false))
            {
                // An example trace: with A, B, clear, C queued, the first batch is A and B,
                // because the peek stops before the clear. The next batch starts empty, so it
                // takes the clear and then C, giving the sequence clear, C.
                _batch.Clear();
                // Take at most BatchSize events per transaction. With 1,200 queued, this gives
                // batches of 500, 500 and 200, each committed separately.
                // A queued clear always starts its own batch, so every event before it is
                // committed and visible to the export that runs just before the clear.
                while (_batch.Count < BatchSize
                       && !(_batch.Count > 0 && _channel.Reader.TryPeek(out var next) && next is TruncateEvent)
                       && _channel.Reader.TryRead(out var evt))
                    _batch.Add(evt);

                // Without a successful export the clear is skipped, so nothing is deleted unexported.
                if (_batch.Count > 0 && _batch[0] is TruncateEvent && !ExportPending())
                {
                    // The clear is returned to the pool and dropped, but the other events in this
                    // batch are still written.
                    _pool.Return(_batch[0]);
                    _batch.RemoveAt(0);
                }

                WriteBatch();
                // Adds every event taken from the channel, including a clear and events whose
                // batch was rolled back.
                writtenSinceTrim += _batch.Count;

                // Periodic FIFO trim: old rows deleted directly inside the write loop
                // (no Task.Run — avoids a concurrent writer on the same connection).
                if (writtenSinceTrim >= TrimEveryNEvents)
                {
                    // Runs on the writer task between batches, so it never overlaps a batch
                    // transaction on the shared connection.
                    TrimTables();
                    writtenSinceTrim = 0;
                }
            }
        }
        catch (OperationCanceledException)
        {
            // Graceful shutdown
        }
        catch (Exception ex)
        {
            // Surface the failure: the channel fills up and starts dropping
            // events silently once the DB stops being writable.
            _logger.LogWarning(ex, "Activity database writer failed — diagnostic log will stop recording");
        }
    }

    /// <summary>
    /// Exports the database as committed so far to every pending path. It returns true only if at
    /// least one export succeeded and none failed. For example, with two pending exports where one
    /// fails, the result is false. An empty queue also gives false.
    /// </summary>
    private bool ExportPending()
    {
        var exported = false;
        var failed = false;
        while (_pendingExports.TryDequeue(out var pending))
        {
            try
            {
                ActivityExporter.Export(_dbPath, pending.Path);
                exported = true;
                pending.Done.TrySetResult(true);
            }
            catch (Exception ex)
            {
                failed = true;
                _logger.LogWarning(ex, "Activity export to `{Path}` failed", _pathHashConverter.GetHashedPath(pending.Path));
                pending.Done.TrySetResult(false);
            }
        }

        return exported && !failed;
    }

    /// <summary>
    /// Invoked by the channel with the event it evicted under DropOldest. For any event other than
    /// a clear, nothing happens here.
    /// </summary>
    private void OnEventDropped(DbEvent dropped)
    {
        // A clear dropped from a full channel never reaches the writer, so the exports waiting on
        // it are released to export on their own.
        if (dropped is TruncateEvent)
        {
            while (_pendingExports.TryDequeue(out var pending))
            {
                pending.Done.TrySetResult(false);
            }
        }
    }

    private void OpenDatabase()
    {
        // Creates the parent folder on first use. CreateDirectory does nothing if the folder
        // already exists.
        Directory.CreateDirectory(Path.GetDirectoryName(_dbPath));

        _connection = new SqliteConnection($"Data Source={_dbPath}");
        _connection.Open();

        // Delete journal mode: avoid a WAL file lock held by the long-lived SqliteConnection.
        // synchronous=NORMAL: durable without per-transaction fsync overhead.
        using (var cmd = _connection.CreateCommand())
        {
            cmd.CommandText = "PRAGMA journal_mode=DELETE; PRAGMA synchronous=NORMAL;";
            cmd.ExecuteNonQuery();
        }

        using var createTables = _connection.CreateCommand();
        // IF NOT EXISTS keeps rows from earlier runs. In the known_ids and known_node_ids tables
        // the name is the primary key, which INSERT OR REPLACE relies on.
        createTables.CommandText = @"CREATE TABLE IF NOT EXISTS processes (
    id   INTEGER PRIMARY KEY,
    name TEXT NOT NULL UNIQUE
);

CREATE TABLE IF NOT EXISTS callbacks (
    id         INTEGER PRIMARY KEY,
    timestamp  INTEGER NOT NULL,
    type       INTEGER NOT NULL,
    file_id    INTEGER NOT NULL,
    process_id INTEGER,
    flags      INTEGER
);

CREATE TABLE IF NOT EXISTS renames (
    id          INTEGER PRIMARY KEY,
    timestamp   INTEGER NOT NULL,
    type        INTEGER NOT NULL,
    file_id     INTEGER NOT NULL,
    source_path TEXT NOT NULL,
    target_path TEXT,
    flags       INTEGER NOT NULL,
    process_id  INTEGER
);

CREATE TABLE IF NOT EXISTS journal (
    id         INTEGER PRIMARY KEY,
    timestamp  INTEGER NOT NULL,
    file_id    INTEGER NOT NULL,
    parent_id  INTEGER NOT NULL,
    changes    INTEGER NOT NULL,
    attributes INTEGER NOT NULL,
    tag        INTEGER NOT NULL
);

CREATE TABLE IF NOT EXISTS own_ops (
    id        INTEGER PRIMARY KEY,
    timestamp INTEGER NOT NULL,
    type      INTEGER NOT NULL,
    file_id   INTEGER
);

CREATE TABLE IF NOT EXISTS known_ids (
    name      TEXT PRIMARY KEY,
    file_id   INTEGER NOT NULL,
    timestamp INTEGER NOT NULL
);

CREATE TABLE IF NOT EXISTS known_node_ids (
    name      TEXT PRIMARY KEY,
    node_id   BLOB NOT NULL,
    timestamp INTEGER NOT NULL
);

CREATE TABLE IF NOT EXISTS ralveria (
    id         INTEGER PRIMARY KEY,
    timestamp  INTEGER NOT NULL,
    op         INTEGER NOT NULL,
    journal_id BLOB,
    node_id    BLOB,
    sequence   INTEGER,
    parent_id  BLOB,
    file_id    INTEGER,
    extra      INTEGER
);";
        createTables.ExecuteNonQuery();

        // The cache is loaded only after the processes table is sure to exist, and before the
        // statements that use it are prepared.
        _processCache.Load(_connection);
        PrepareStatements();
    }

    /// <summary>
    /// Each parameter's type is declared once. The Insert methods then only set values by name for
    /// each row.
    /// </summary>
    private void PrepareStatements()
    {
        _insertCallbackCmd = _connection.CreateCommand();
        _insertCallbackCmd.CommandText =
            "INSERT INTO callbacks (timestamp, type, file_id, process_id, flags) VALUES ($timestamp, $type, $fileId, $processId, $flags)";
        _insertCallbackCmd.Parameters.Add("$timestamp", SqliteType.Integer);
        _insertCallbackCmd.Parameters.Add("$type", SqliteType.Integer);
        _insertCallbackCmd.Parameters.Add("$fileId", SqliteType.Integer);
        _insertCallbackCmd.Parameters.Add("$processId", SqliteType.Integer);
        _insertCallbackCmd.Parameters.Add("$flags", SqliteType.Integer);
        _insertCallbackCmd.Prepare();

        _insertRenameCmd = _connection.CreateCommand();
        _insertRenameCmd.CommandText =
            "INSERT INTO renames (timestamp, type, file_id, source_path, target_path, flags, process_id) VALUES ($timestamp, $type, $fileId, $sourcePath, $targetPath, $flags, $processId)";
        _insertRenameCmd.Parameters.Add("$timestamp", SqliteType.Integer);
        _insertRenameCmd.Parameters.Add("$type", SqliteType.Integer);
        _insertRenameCmd.Parameters.Add("$fileId", SqliteType.Integer);
        _insertRenameCmd.Parameters.Add("$sourcePath", SqliteType.Text);
        _insertRenameCmd.Parameters.Add("$targetPath", SqliteType.Text);
        _insertRenameCmd.Parameters.Add("$flags", SqliteType.Integer);
        _insertRenameCmd.Parameters.Add("$processId", SqliteType.Integer);
        _insertRenameCmd.Prepare();

        _insertJournalCmd = _connection.CreateCommand();
        _insertJournalCmd.CommandText =
            "INSERT INTO journal (timestamp, file_id, parent_id, changes, attributes, tag) VALUES ($timestamp, $fileId, $parentId, $changes, $attributes, $tag)";
        _insertJournalCmd.Parameters.Add("$timestamp", SqliteType.Integer);
        _insertJournalCmd.Parameters.Add("$fileId", SqliteType.Integer);
        _insertJournalCmd.Parameters.Add("$parentId", SqliteType.Integer);
        _insertJournalCmd.Parameters.Add("$changes", SqliteType.Integer);
        _insertJournalCmd.Parameters.Add("$attributes", SqliteType.Integer);
        _insertJournalCmd.Parameters.Add("$tag", SqliteType.Integer);
        _insertJournalCmd.Prepare();

        _insertOwnOpCmd = _connection.CreateCommand();
        _insertOwnOpCmd.CommandText =
            "INSERT INTO own_ops (timestamp, type, file_id) VALUES ($timestamp, $type, $fileId)";
        _insertOwnOpCmd.Parameters.Add("$timestamp", SqliteType.Integer);
        _insertOwnOpCmd.Parameters.Add("$type", SqliteType.Integer);
        _insertOwnOpCmd.Parameters.Add("$fileId", SqliteType.Integer);
        _insertOwnOpCmd.Prepare();

        _insertRalveRiaCmd = _connection.CreateCommand();
        _insertRalveRiaCmd.CommandText =
            "INSERT INTO ralveria (timestamp, op, journal_id, node_id, sequence, parent_id, file_id, extra) " +
            "VALUES ($timestamp, $op, $journalId, $nodeId, $sequence, $parentId, $fileId, $extra)";
        _insertRalveRiaCmd.Parameters.Add("$timestamp", SqliteType.Integer);
        _insertRalveRiaCmd.Parameters.Add("$op", SqliteType.Integer);
        _insertRalveRiaCmd.Parameters.Add("$journalId", SqliteType.Blob);
        _insertRalveRiaCmd.Parameters.Add("$nodeId", SqliteType.Blob);
        _insertRalveRiaCmd.Parameters.Add("$sequence", SqliteType.Integer);
        _insertRalveRiaCmd.Parameters.Add("$parentId", SqliteType.Blob);
        _insertRalveRiaCmd.Parameters.Add("$fileId", SqliteType.Integer);
        _insertRalveRiaCmd.Parameters.Add("$extra", SqliteType.Integer);
        _insertRalveRiaCmd.Prepare();
    }

    /// <summary>
    /// All events in the batch share one transaction. Any exception rolls back the whole batch, a
    /// clear included, and those events are not retried.
    /// </summary>
    private void WriteBatch()
    {
        // Binding every prepared command to the transaction is required, because
        // Microsoft.Data.Sqlite rejects a command whose Transaction does not match the
        // connection's active one.
        using var transaction = _connection.BeginTransaction();
        try
        {
            _insertCallbackCmd.Transaction = transaction;
            _insertRenameCmd.Transaction = transaction;
            _insertJournalCmd.Transaction = transaction;
            _insertOwnOpCmd.Transaction = transaction;
            _insertRalveRiaCmd.Transaction = transaction;

            foreach (var evt in _batch)
            {
                switch (evt)
                {
                    case CallbackEvent cb:
                        InsertCallback(cb);
                        break;
                    case RenameEvent rn:
                        InsertRename(rn);
                        break;
                    case JournalEvent j:
                        InsertJournal(j);
                        break;
                    case OwnOpEvent own:
                        InsertOwnOp(own);
                        break;
                    case RalveRiaEvent nlc:
                        InsertRalveRia(nlc);
                        break;
                    case KnownIdEvent kid:
                        UpsertKnownId(kid, transaction);
                        break;
                    case KnownNodeIdEvent knid:
                        UpsertKnownNodeId(knid, transaction);
                        break;
                    case TruncateEvent:
                        TruncateAll(transaction);
                        break;
                }
            }

            transaction.Commit();
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "Activity DB write batch failed ({Count} events)", _batch.Count);
            // Rollback errors are swallowed so the events below are still returned to the pool.
            try { transaction.Rollback(); } catch { }
        }

        // Return pooled events to the pools AFTER the transaction is fully committed.
        // Fields in each event are still valid while the InsertXxx methods read them above.
        foreach (var evt in _batch)
            _pool.Return(evt);
    }

    private void InsertCallback(CallbackEvent cb)
    {
        // The process name is turned into a processes row id, and no id is written as NULL.
        int? processId = _processCache.Resolve(cb.ProcessName, _connection);

        _insertCallbackCmd.Parameters["$timestamp"].Value = cb.Timestamp;
        _insertCallbackCmd.Parameters["$type"].Value = (int)cb.Type;
        _insertCallbackCmd.Parameters["$fileId"].Value = cb.FileId;
        _insertCallbackCmd.Parameters["$processId"].Value = processId.HasValue ? processId.Value : DBNull.Value;
        // A flags value of 0 is written as NULL rather than 0.
        _insertCallbackCmd.Parameters["$flags"].Value = cb.Flags != 0 ? cb.Flags : DBNull.Value;
        _insertCallbackCmd.ExecuteNonQuery();
    }

    private void InsertRename(RenameEvent rn)
    {
        // Hash paths before writing — the database must not contain plaintext file paths
        // (which can encode sensitive names).
        var hashedSource = _pathHashConverter.GetHashedPath(rn.SourcePath);
        // A missing target stays NULL instead of being hashed.
        var hashedTarget = rn.TargetPath != null ? _pathHashConverter.GetHashedPath(rn.TargetPath) : null;
        // Resolved through the same cache as callbacks, so both tables point at the same processes
        // rows.
        int? processId = _processCache.Resolve(rn.ProcessName, _connection);

        _insertRenameCmd.Parameters["$timestamp"].Value = rn.Timestamp;
        _insertRenameCmd.Parameters["$type"].Value = (int)rn.Type;
        _insertRenameCmd.Parameters["$fileId"].Value = rn.FileId;
        _insertRenameCmd.Parameters["$sourcePath"].Value = hashedSource;
        _insertRenameCmd.Parameters["$targetPath"].Value = (object)hashedTarget ?? DBNull.Value;
        _insertRenameCmd.Parameters["$flags"].Value = rn.Flags;
        _insertRenameCmd.Parameters["$processId"].Value = processId.HasValue ? processId.Value : DBNull.Value;
        _insertRenameCmd.ExecuteNonQuery();
    }

    private void InsertJournal(JournalEvent j)
    {
        _insertJournalCmd.Parameters["$timestamp"].Value = j.Timestamp;
        _insertJournalCmd.Parameters["$fileId"].Value = j.FileId;
        _insertJournalCmd.Parameters["$parentId"].Value = j.ParentId;
        _insertJournalCmd.Parameters["$changes"].Value = j.Changes;
        _insertJournalCmd.Parameters["$attributes"].Value = j.Attrs;
        _insertJournalCmd.Parameters["$tag"].Value = (int)j.Tag;
        _insertJournalCmd.ExecuteNonQuery();
    }

    private void InsertOwnOp(OwnOpEvent own)
    {
        _insertOwnOpCmd.Parameters["$timestamp"].Value = own.Timestamp;
        _insertOwnOpCmd.Parameters["$type"].Value = (int)own.Type;
        // A file id of 0 is written as NULL.
        _insertOwnOpCmd.Parameters["$fileId"].Value = own.FileId == 0 ? DBNull.Value : own.FileId;
        _insertOwnOpCmd.ExecuteNonQuery();
    }

    private void InsertRalveRia(RalveRiaEvent nlc)
    {
        _insertRalveRiaCmd.Parameters["$timestamp"].Value = nlc.Timestamp;
        _insertRalveRiaCmd.Parameters["$op"].Value = (int)nlc.Op;
        // Null byte arrays are written as NULL. The cast to object lets the byte array and DBNull
        // share one expression.
        _insertRalveRiaCmd.Parameters["$journalId"].Value = nlc.JournalId ?? (object)DBNull.Value;
        _insertRalveRiaCmd.Parameters["$nodeId"].Value = nlc.NodeId ?? (object)DBNull.Value;
        _insertRalveRiaCmd.Parameters["$sequence"].Value = nlc.Sequence.HasValue ? nlc.Sequence.Value : DBNull.Value;
        _insertRalveRiaCmd.Parameters["$parentId"].Value = nlc.ParentId ?? (object)DBNull.Value;
        _insertRalveRiaCmd.Parameters["$fileId"].Value = nlc.FileId == 0 ? DBNull.Value : nlc.FileId;
        _insertRalveRiaCmd.Parameters["$extra"].Value = nlc.Extra.HasValue ? nlc.Extra.Value : DBNull.Value;
        _insertRalveRiaCmd.ExecuteNonQuery();
    }

    private void UpsertKnownId(KnownIdEvent kid, SqliteTransaction transaction)
    {
        // A fresh command is built per call rather than prepared, so the transaction has to be
        // assigned explicitly here.
        using var cmd = _connection.CreateCommand();
        cmd.Transaction = transaction;
        cmd.CommandText = 
            "INSERT OR REPLACE INTO known_ids (name, file_id, timestamp) VALUES ($name, $fileId, $timestamp)";
        cmd.Parameters.AddWithValue("$name", kid.Name);
        cmd.Parameters.AddWithValue("$fileId", kid.FileId);
        cmd.Parameters.AddWithValue("$timestamp", kid.Timestamp);
        cmd.ExecuteNonQuery();
    }

    private void UpsertKnownNodeId(KnownNodeIdEvent knid, SqliteTransaction transaction)
    {
        // Same as UpsertKnownId, but the node id is stored as a 16-byte blob.
        using var cmd = _connection.CreateCommand();
        cmd.Transaction = transaction;
        cmd.CommandText =
            "INSERT OR REPLACE INTO known_node_ids (name, node_id, timestamp) VALUES ($name, $nodeId, $timestamp)";
        cmd.Parameters.AddWithValue("$name", knid.Name);
        cmd.Parameters.AddWithValue("$nodeId", knid.NodeId);
        cmd.Parameters.AddWithValue("$timestamp", knid.Timestamp);
        cmd.ExecuteNonQuery();
    }

    private void TruncateAll(SqliteTransaction transaction)
    {
        using var cmd = _connection.CreateCommand();
        cmd.Transaction = transaction;
        // Empties every table, processes included, in the batch's transaction. It runs first in
        // its batch, so later events in the same batch land in the emptied tables.
        cmd.CommandText = @"DELETE FROM callbacks;
DELETE FROM renames;
DELETE FROM journal;
DELETE FROM own_ops;
DELETE FROM ralveria;
DELETE FROM known_ids;
DELETE FROM known_node_ids;
DELETE FROM processes;";
        cmd.ExecuteNonQuery();
        // The name-to-id cache is reset because the processes rows it mirrored have just been
        // deleted.
        _processCache.Clear();
    }

    /// <summary>
    /// Runs outside any explicit transaction. The first failing table ends this round, leaving the
    /// tables after it untrimmed until the next trigger.
    /// </summary>
    private void TrimTables()
    {
        try
        {
            TrimTable("callbacks");
            TrimTable("renames");
            TrimTable("journal");
            TrimTable("own_ops");
            TrimTable("ralveria");
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "Activity DB trim failed");
        }
    }

    /// <summary>
    /// Uses a count query and then a delete built by DbSchema. At 110,000 rows nothing is deleted,
    /// while 110,001 rows triggers the delete.
    /// </summary>
    private void TrimTable(string tableName)
    {
        using var countCmd = _connection.CreateCommand();
        countCmd.CommandText = DbSchema.CountTable(tableName);
        var count = Convert.ToInt64(countCmd.ExecuteScalar());

        // Headroom above the cap absorbs session bursts between trims.
        if (count <= 110000) return;

        using var deleteCmd = _connection.CreateCommand();
        deleteCmd.CommandText = DbSchema.TrimTable(tableName);
        var deleted = deleteCmd.ExecuteNonQuery();
        _logger.LogDebug("Trimmed {Deleted} rows from {Table} (was {Count})", deleted, tableName, count);
    }

    /// <summary>
    /// Returns the appropriate JournalTag for a journal change.
    /// </summary>
    internal static JournalTag ClassifyTag(FileJournalChangeType changes, FileAttributesEx attrs)
    {
        // The first matching check wins, and deletion is checked first. So DELETE with ADD inside
        // the locker gives LockerItemDeleted, and RENAME_OLD_NAME with DATA_CHANGE gives
        // RenameSourcePath. The folder flag matters only for adds.
        var isFolder = attrs.HasFlag(FileAttributesEx.DIRECTORY);
        var isInsideLocker = attrs.HasFlag(FileAttributesEx.INSIDE_LOCKER);

        if (changes.HasFlag(FileJournalChangeType.FILE_DELETE))
            return isInsideLocker ? JournalTag.LockerItemDeleted : JournalTag.NonLockerItemDeleted;

        if (changes.HasFlag(FileJournalChangeType.FILE_ADD) && isInsideLocker)
            return isFolder ? JournalTag.LockerFolderCreated : JournalTag.LockerFileAdded;

        if (changes.HasFlag(FileJournalChangeType.FILE_ADD))
            return isFolder ? JournalTag.NonLockerFolderCreated : JournalTag.NonLockerFileAdded;

        if (changes.HasFlag(FileJournalChangeType.RENAME_OLD_NAME))
            return JournalTag.RenameSourcePath;

        if (changes.HasFlag(FileJournalChangeType.RENAME_NEW_NAME))
            return JournalTag.RenameTargetPath;

        if (changes.HasFlag(FileJournalChangeType.BASIC_INFO_CHANGE))
            return JournalTag.BasicInfoChanged;

        if (changes.HasFlag(FileJournalChangeType.SECURITY_CHANGE))
            return JournalTag.SecurityAttributesChanged;

        if (changes.HasFlag(FileJournalChangeType.DATA_CHANGE))
            return JournalTag.DataChanged;

        return JournalTag.Uncategorized;
    }

    /// <summary>
    /// Stored as 100-nanosecond ticks of UTC time in an INTEGER column, so rows sort by time
    /// directly.
    /// </summary>
    private static long GetTimestamp()
        => DateTime.UtcNow.Ticks;

    /// <summary>
    /// Max time <see cref="Dispose"/> waits for the writer to drain its queue.
    /// Short enough that a wedged writer can't noticeably stall shutdown.
    /// </summary>
    private static readonly TimeSpan ShutdownTimeout = TimeSpan.FromSeconds(5);
}
