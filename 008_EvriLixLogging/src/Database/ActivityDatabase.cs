/*
 * Records file activity events into a local SQLite database through a bounded in-memory channel
 * and a single background writer. The public logging methods stamp each event with UTC ticks, fill
 * a pooled event object and hand it to the channel without blocking; once 10,000 events are
 * queued, the oldest is evicted. Start launches WriterLoop, which opens the database and reads
 * events in batches of up to 500. It writes each batch in one transaction, returns the objects to
 * the pool and trims the tables after every 5,000 written events. ExportToFile reaches the writer
 * through a queue of pending export paths plus a clear event, so the export and the clear run on
 * the writer's task in order. Dispose completes the channel, waits up to five seconds for the
 * writer, then disposes the commands and the connection.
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
using EvriLix.Logging.Constants;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.Logging;
using EvriLix.Shared.Data;

namespace EvriLix.Logging.Database
{
    public sealed class ActivityDatabase : IActivityLog, IDisposable
    {
        /// <summary>
        /// Upper bound on events per transaction, and the initial capacity of the reused _batch
        /// list.
        /// </summary>
        private const int BatchSize = 500;
        /// <summary>
        /// WriterLoop runs TrimTables once its count of events taken into batches reaches this.
        /// Events in a batch that was rolled back still count.
        /// </summary>
        private const int TrimEveryNEvents = 5000;
        /// <summary>
        /// How long Dispose waits for the writer to drain the channel before cancelling it.
        /// </summary>
        private static readonly TimeSpan ShutdownTimeout = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Any thread may write to this channel; only WriterLoop reads it, which matches
        /// SingleReader below.
        /// </summary>
        private readonly Channel<DbEvent> _channel;
        /// <summary>
        /// Event objects are rented by the logging methods and handed back by the writer after each
        /// batch, or when a clear event is discarded.
        /// </summary>
        private readonly EventPool _pool = new();
        private readonly ProcessCache _processCache;
        private readonly IPathHashConverter _pathHashConverter;
        private readonly ILogger<ActivityDatabase> _logger;
        /// <summary>
        /// Touched only on the writer's task; it is cleared at the start of every pass.
        /// </summary>
        private readonly List<DbEvent> _batch = new(BatchSize);
        private readonly string _dbPath;
        private readonly CancellationTokenSource _cts;
        /// <summary>
        /// ExportToFile adds entries here. ExportPending empties the queue on the writer's task,
        /// and OnEventDropped empties it when a clear event is evicted.
        /// </summary>
        private readonly ConcurrentQueue<(string Path, TaskCompletionSource<bool> Done)> _pendingExports = new();

        /// <summary>
        /// Stays null until Start runs; ExportToFile and Dispose both handle the null case.
        /// </summary>
        private Task? _writerTask;
        /// <summary>
        /// The connection and the prepared commands below are created on the writer's task by
        /// OpenDatabase and stay null until it runs.
        /// </summary>
        private SqliteConnection? _connection;
        private SqliteCommand? _insertCallbackCmd;
        private SqliteCommand? _insertRenameCmd;
        private SqliteCommand? _insertJournalCmd;
        private SqliteCommand? _insertOwnOpCmd;
        private SqliteCommand? _insertRalveRiaCmd;

        public ActivityDatabase(IPathHashConverter pathHashConverter, ILogger<ActivityDatabase> logger)
        {
            _pathHashConverter = pathHashConverter;
            _logger = logger;
            _dbPath = LoggingConstants.ACTIVITY_DB_PATH;
            _processCache = new ProcessCache();
            _cts = new CancellationTokenSource();

            // When the channel is full, DropOldest evicts the oldest queued event so that writers
            // never wait. The channel passes each evicted item to OnEventDropped.
            _channel = Channel.CreateBounded<DbEvent>(new BoundedChannelOptions(10_000)
            {
                FullMode = BoundedChannelFullMode.DropOldest,
                SingleReader = true
            }, OnEventDropped);
        }

        public void Start()
        {
            // Events logged before this call wait in the channel, up to its capacity, until the
            // writer starts reading.
            _writerTask = Task.Run(() => WriterLoop(_cts.Token));
        }

        public void LogCallback(ActivityCallbackType type, FileId fileId, string processName, int flags = 0)
        {
            // The process name is stored as given here and is turned into a process row id only
            // when the batch is written.
            _channel.Writer.TryWrite(_pool.RentCallback().Init(
                GetTimestamp(), type, (long)fileId, processName, flags));
        }

        public void LogRename(FileId fileId, string sourcePath, string targetPath,
            RenameCallbackParameters.RenameFlags flags, string processName)
        {
            // Paths are kept raw in the event; InsertRename hashes them on the writer's task.
            _channel.Writer.TryWrite(_pool.RentRename().Init(
                GetTimestamp(), RenameType.Set, (long)fileId, sourcePath, targetPath, (int)flags, processName));
        }

        public void LogRenameCompletion(FileId fileId, string sourcePath, string currentPath, string processName)
        {
            // A completion reuses the rename layout: the current path goes into the target column
            // and flags are 0.
            _channel.Writer.TryWrite(_pool.RentRename().Init(
                GetTimestamp(), RenameType.Completion, (long)fileId, sourcePath, currentPath, 0, processName));
        }

        public void LogJournalChange(FileId fileId, FileId parentId, FileJournalChangeType changes,
            FileAttributesEx attrs)
        {
            // The tag is computed on the caller's thread, so the stored row carries both the raw
            // change bits and their classification.
            var tag = ClassifyTag(changes, attrs);
            _channel.Writer.TryWrite(_pool.RentJournal().Init(
                GetTimestamp(), (long)fileId, (long)parentId, (int)changes, (int)attrs, tag));
        }

        public void LogOwnOp(OwnOpType type, FileId fileId)
        {
            _channel.Writer.TryWrite(_pool.RentOwnOp().Init(GetTimestamp(), type, (long)fileId));
        }

        public void LogRalveRiaOp(RalveRiaOp op, Guid journalId, long? sequence = null, Guid? nodeId = null,
            Guid? parentId = null, FileId fileId = default, long? extra = null)
        {
            // Guids become 16-byte arrays and absent optional ids stay null, which InsertRalveRia
            // stores as NULL. A default fileId is likewise stored as NULL.
            _channel.Writer.TryWrite(_pool.RentRalveRia().Init(
                GetTimestamp(), op, journalId.ToByteArray(),
                nodeId.HasValue ? nodeId.Value.ToByteArray() : null, sequence,
                parentId.HasValue ? parentId.Value.ToByteArray() : null, (long)fileId, extra));
        }

        public void SetKnownFileId(string name, FileId fileId)
        {
            // Stored with INSERT OR REPLACE keyed by name, so the latest value written for a name
            // wins.
            _channel.Writer.TryWrite(_pool.RentKnownId().Init(GetTimestamp(), name, (long)fileId));
        }

        public void SetKnownNodeId(string name, Guid nodeId)
        {
            _channel.Writer.TryWrite(_pool.RentKnownNodeId().Init(GetTimestamp(), name, nodeId.ToByteArray()));
        }

        /// <summary>
        /// Blocks the caller until the export is done, and returns the target path even when the
        /// export failed, since failures are only logged.
        /// </summary>
        public string ExportToFile()
        {
            // The name uses local time to the second, so two exports within the same second target
            // the same path.
            var exportFileName = $"activity-{DateTime.Now:yyyy-MM-dd-HHmmss}.log";
            var exportPath = Path.Combine(AppConstants.LOGS_DIRECTORY_PATH, exportFileName);

            try
            {
                // With no database file there is nothing to export or clear, so a placeholder file
                // is written instead.
                if (!File.Exists(_dbPath))
                {
                    File.WriteAllText(exportPath, "# Activity export — no data yet (database not created)\r\n");
                    return exportPath;
                }

                // Export and clearing are queued as an event instead of run here, so they are ordered
                // after every event logged before the export and run on the writer's task. Events
                // logged after this call are written after the clear and survive it.
                var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                // The pending entry is queued before the clear event so that the writer finds it
                // when it reaches that event.
                _pendingExports.Enqueue((exportPath, done));
                _channel.Writer.TryWrite(_pool.RentTruncate().Init(GetTimestamp()));
                if (_writerTask is { } writerTask)
                {
                    // Waits with no timeout until the writer settles this export or the writer
                    // task ends, for example after a failure or Dispose.
                    Task.WaitAny(done.Task, writerTask);
                }

                // Without a running writer, or when the queued clear was dropped, the file is
                // exported as it stands.
                if (!done.Task.IsCompleted || !done.Task.Result)
                {
                    // IsCompleted is checked before Result, so Result never blocks. A false result
                    // also comes from a failed export in ExportPending, so that export is retried
                    // here on the caller's thread.
                    ActivityExporter.Export(_dbPath, exportPath);
                }
            }
            catch (Exception ex)
            {
                // The path is hashed before it reaches the log.
                _logger.LogWarning(ex, "Activity export to `{Path}` failed",
                    _pathHashConverter.GetHashedPath(exportPath));
            }

            return exportPath;
        }

        /// <summary>
        /// Completing the channel lets WriterLoop write what is still queued; WaitToReadAsync then
        /// returns false and the loop ends.
        /// </summary>
        public void Dispose()
        {
            _channel.Writer.TryComplete();
            var drained = true;
            try
            {
                // With no writer task there is nothing to wait for, so drained is true. An
                // exception from Wait is swallowed, which leaves drained at its default of true.
                drained = _writerTask?.Wait(ShutdownTimeout) ?? true;
            }
            catch
            {
            }

            if (!drained)
            {
                _logger.LogWarning("Activity DB writer did not drain within {Timeout}s on shutdown",
                    ShutdownTimeout.TotalSeconds);
            }

            // Cancelling only after the wait lets a writer that is still running stop at its next
            // WaitToReadAsync.
            _cts.Cancel();
            _insertCallbackCmd?.Dispose();
            _insertRenameCmd?.Dispose();
            _insertJournalCmd?.Dispose();
            _insertOwnOpCmd?.Dispose();
            _insertRalveRiaCmd?.Dispose();
            _connection?.Dispose();
            _cts.Dispose();
        }

        /// <summary>
        /// If OpenDatabase or a read throws, the task ends after logging. Later events then pile up
        /// in the channel with the oldest evicted, and waiting ExportToFile calls return because
        /// the writer task has completed.
        /// </summary>
        private async Task WriterLoop(CancellationToken ct)
        {
            try
            {
                OpenDatabase();
                var writtenSinceTrim = 0;

                // Returns false once the channel is completed and empty; cancelling ct makes it
                // throw OperationCanceledException.
                while (await _channel.Reader.WaitToReadAsync(ct).ConfigureAwait(false))
                {
                    _batch.Clear();
                    // Reads at most BatchSize events per transaction; a larger backlog is handled
                    // over several passes of the outer loop.
                    // A queued clear always starts its own batch, so every event before it is
                    // committed and visible to the export that runs just before the clear.
                    while (_batch.Count < BatchSize
                           && !(_batch.Count > 0 && _channel.Reader.TryPeek(out var next) && next is TruncateEvent)
                           && _channel.Reader.TryRead(out var evt))
                    {
                        // Example: with 1,200 queued events and a clear at index 700, the passes
                        // read 500 events, then 200 (stopping before the clear), then the clear
                        // plus up to 499 more.
                        _batch.Add(evt);
                    }

                    // A clear at the head of a batch first runs every pending export. It stays in
                    // the batch and empties the tables only if ExportPending reports success;
                    // otherwise it is handed back to the pool and the data is kept.
                    if (_batch.Count > 0 && _batch[0] is TruncateEvent && !ExportPending())
                    {
                        _pool.Return(_batch[0]);
                        _batch.RemoveAt(0);
                    }

                    // WriteBatch hands every event back to the pool whether or not its transaction
                    // commits.
                    WriteBatch();
                    writtenSinceTrim += _batch.Count;

                    if (writtenSinceTrim >= TrimEveryNEvents)
                    {
                        // Trimming runs after the batch's transaction has ended, as separate
                        // statements.
                        TrimTables();
                        writtenSinceTrim = 0;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // graceful shutdown
            }
            catch (Exception ex)
            {
                // Writing stops for the rest of the process lifetime; nothing restarts this loop.
                _logger.LogWarning(ex, "Activity database writer failed — diagnostic log will stop recording");
            }
        }

        /// <summary>
        /// Several ExportToFile calls queued before one clear are all served here. The result is
        /// true only if at least one export succeeded and none failed. Example: with two pending
        /// exports and one throwing, it returns false, no clear happens, and the failed caller
        /// exports on its own.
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
                    _logger.LogWarning(ex, "Activity export to `{Path}` failed",
                        _pathHashConverter.GetHashedPath(pending.Path));
                    pending.Done.TrySetResult(false);
                }
            }

            return exported && !failed;
        }

        /// <summary>
        /// The channel calls this on the producer's thread, inside the TryWrite that caused the
        /// eviction.
        /// </summary>
        private void OnEventDropped(DbEvent dropped)
        {
            // A clear dropped from a full channel never reaches the writer, so the exports waiting
            // on it are released to export on their own.
            if (dropped is TruncateEvent)
            {
                // Every pending export is released, including those waiting on clear events still
                // in the channel; those clears later find nothing pending and are discarded by
                // WriterLoop.
                while (_pendingExports.TryDequeue(out var pending))
                {
                    pending.Done.TrySetResult(false);
                }
            }
        }

        private void OpenDatabase()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_dbPath)!);
            _connection = new SqliteConnection($"Data Source={_dbPath}");
            _connection.Open();

            using var pragma = _connection.CreateCommand();
            // journal_mode=DELETE selects SQLite's rollback journal, which is deleted at each
            // commit; synchronous=NORMAL sets how often SQLite syncs to disk.
            pragma.CommandText = "PRAGMA journal_mode=DELETE; PRAGMA synchronous=NORMAL;";
            pragma.ExecuteNonQuery();

            using var cmd = _connection.CreateCommand();
            // IF NOT EXISTS keeps rows from earlier runs. processes.name is UNIQUE, and known_ids
            // and known_node_ids are keyed by name so the upserts replace rows.
            cmd.CommandText = """
                CREATE TABLE IF NOT EXISTS processes (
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
                );
                """;
            cmd.ExecuteNonQuery();

            // The cache is loaded before any insert, so names already in processes map to their
            // existing ids.
            _processCache.Load(_connection);
            PrepareStatements();
        }

        /// <summary>
        /// Each command is prepared once and reused for every row, with only the parameter values
        /// changing; the parameter names must match those set in the Insert methods.
        /// </summary>
        private void PrepareStatements()
        {
            _insertCallbackCmd = _connection!.CreateCommand();
            _insertCallbackCmd.CommandText = "INSERT INTO callbacks (timestamp, type, file_id, process_id, flags) VALUES ($timestamp, $type, $fileId, $processId, $flags)";
            _insertCallbackCmd.Parameters.Add("$timestamp", SqliteType.Integer);
            _insertCallbackCmd.Parameters.Add("$type", SqliteType.Integer);
            _insertCallbackCmd.Parameters.Add("$fileId", SqliteType.Integer);
            _insertCallbackCmd.Parameters.Add("$processId", SqliteType.Integer);
            _insertCallbackCmd.Parameters.Add("$flags", SqliteType.Integer);
            _insertCallbackCmd.Prepare();

            _insertRenameCmd = _connection.CreateCommand();
            _insertRenameCmd.CommandText = "INSERT INTO renames (timestamp, type, file_id, source_path, target_path, flags, process_id) VALUES ($timestamp, $type, $fileId, $sourcePath, $targetPath, $flags, $processId)";
            _insertRenameCmd.Parameters.Add("$timestamp", SqliteType.Integer);
            _insertRenameCmd.Parameters.Add("$type", SqliteType.Integer);
            _insertRenameCmd.Parameters.Add("$fileId", SqliteType.Integer);
            _insertRenameCmd.Parameters.Add("$sourcePath", SqliteType.Text);
            _insertRenameCmd.Parameters.Add("$targetPath", SqliteType.Text);
            _insertRenameCmd.Parameters.Add("$flags", SqliteType.Integer);
            _insertRenameCmd.Parameters.Add("$processId", SqliteType.Integer);
            _insertRenameCmd.Prepare();

            _insertJournalCmd = _connection.CreateCommand();
            _insertJournalCmd.CommandText = "INSERT INTO journal (timestamp, file_id, parent_id, changes, attributes, tag) VALUES ($timestamp, $fileId, $parentId, $changes, $attributes, $tag)";
            _insertJournalCmd.Parameters.Add("$timestamp", SqliteType.Integer);
            _insertJournalCmd.Parameters.Add("$fileId", SqliteType.Integer);
            _insertJournalCmd.Parameters.Add("$parentId", SqliteType.Integer);
            _insertJournalCmd.Parameters.Add("$changes", SqliteType.Integer);
            _insertJournalCmd.Parameters.Add("$attributes", SqliteType.Integer);
            _insertJournalCmd.Parameters.Add("$tag", SqliteType.Integer);
            _insertJournalCmd.Prepare();

            _insertOwnOpCmd = _connection.CreateCommand();
            _insertOwnOpCmd.CommandText = "INSERT INTO own_ops (timestamp, type, file_id) VALUES ($timestamp, $type, $fileId)";
            _insertOwnOpCmd.Parameters.Add("$timestamp", SqliteType.Integer);
            _insertOwnOpCmd.Parameters.Add("$type", SqliteType.Integer);
            _insertOwnOpCmd.Parameters.Add("$fileId", SqliteType.Integer);
            _insertOwnOpCmd.Prepare();

            _insertRalveRiaCmd = _connection.CreateCommand();
            _insertRalveRiaCmd.CommandText = "INSERT INTO ralveria (timestamp, op, journal_id, node_id, sequence, parent_id, file_id, extra) VALUES ($timestamp, $op, $journalId, $nodeId, $sequence, $parentId, $fileId, $extra)";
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

        private void WriteBatch()
        {
            // Each batch gets a new transaction, so every reused command is rebound to it before
            // any insert.
            using var transaction = _connection!.BeginTransaction();
            try
            {
                _insertCallbackCmd!.Transaction = transaction;
                _insertRenameCmd!.Transaction = transaction;
                _insertJournalCmd!.Transaction = transaction;
                _insertOwnOpCmd!.Transaction = transaction;
                _insertRalveRiaCmd!.Transaction = transaction;

                foreach (var evt in _batch)
                {
                    // An event of a type not matched here is skipped without a row.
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
                        // WriterLoop places a clear only at the head of a batch, so it runs before
                        // the inserts of the events that follow it in the same transaction.
                        case TruncateEvent:
                            TruncateAll(transaction);
                            break;
                    }
                }

                transaction.Commit();
            }
            catch (Exception ex)
            {
                // Any failure rolls back the whole batch, including a clear; its events are lost
                // and are not queued again.
                _logger.LogDebug(ex, "Activity DB write batch failed ({Count} events)", _batch.Count);
                try
                {
                    transaction.Rollback();
                }
                catch
                {
                }
            }

            // Handed back after both commit and rollback, so the pool gets every rented object
            // back exactly once per batch.
            foreach (var evt in _batch)
            {
                _pool.Return(evt);
            }
        }

        private void InsertCallback(CallbackEvent cb)
        {
            // The cache maps the process name to a processes row id; when it returns no id, the
            // column is NULL.
            var processId = _processCache.Resolve(cb.ProcessName, _connection);
            _insertCallbackCmd!.Parameters["$timestamp"].Value = cb.Timestamp;
            _insertCallbackCmd.Parameters["$type"].Value = (int)cb.Type;
            _insertCallbackCmd.Parameters["$fileId"].Value = (long)cb.FileId;
            _insertCallbackCmd.Parameters["$processId"].Value = processId.HasValue ? (object)processId.Value : DBNull.Value;
            // A flags value of 0 is stored as NULL.
            _insertCallbackCmd.Parameters["$flags"].Value = cb.Flags != 0 ? (object)cb.Flags : DBNull.Value;
            _insertCallbackCmd.ExecuteNonQuery();
        }

        private void InsertRename(RenameEvent rn)
        {
            // Only hashed paths are stored. The source is always hashed; the target is hashed only
            // when present.
            var hashedSource = _pathHashConverter.GetHashedPath(rn.SourcePath);
            var hashedTarget = rn.TargetPath != null ? _pathHashConverter.GetHashedPath(rn.TargetPath) : null;

            var processId = _processCache.Resolve(rn.ProcessName, _connection);
            _insertRenameCmd!.Parameters["$timestamp"].Value = rn.Timestamp;
            _insertRenameCmd.Parameters["$type"].Value = (int)rn.Type;
            _insertRenameCmd.Parameters["$fileId"].Value = (long)rn.FileId;
            _insertRenameCmd.Parameters["$sourcePath"].Value = hashedSource;
            _insertRenameCmd.Parameters["$targetPath"].Value = (object?)hashedTarget ?? DBNull.Value;
            _insertRenameCmd.Parameters["$flags"].Value = rn.Flags;
            _insertRenameCmd.Parameters["$processId"].Value = processId.HasValue ? (object)processId.Value : DBNull.Value;
            _insertRenameCmd.ExecuteNonQuery();
        }

        private void InsertJournal(JournalEvent j)
        {
            _insertJournalCmd!.Parameters["$timestamp"].Value = j.Timestamp;
            _insertJournalCmd.Parameters["$fileId"].Value = (long)j.FileId;
            _insertJournalCmd.Parameters["$parentId"].Value = (long)j.ParentId;
            _insertJournalCmd.Parameters["$changes"].Value = j.Changes;
            _insertJournalCmd.Parameters["$attributes"].Value = j.Attrs;
            // The tag computed by ClassifyTag is stored as its integer value.
            _insertJournalCmd.Parameters["$tag"].Value = (int)j.Tag;
            _insertJournalCmd.ExecuteNonQuery();
        }

        private void InsertOwnOp(OwnOpEvent own)
        {
            _insertOwnOpCmd!.Parameters["$timestamp"].Value = own.Timestamp;
            _insertOwnOpCmd.Parameters["$type"].Value = (int)own.Type;
            // A default file id means none was given and is stored as NULL; here and in ralveria a
            // real id equal to the default would be stored as NULL as well.
            _insertOwnOpCmd.Parameters["$fileId"].Value = own.FileId != default ? (long)own.FileId : DBNull.Value;
            _insertOwnOpCmd.ExecuteNonQuery();
        }

        private void InsertRalveRia(RalveRiaEvent nlc)
        {
            _insertRalveRiaCmd!.Parameters["$timestamp"].Value = nlc.Timestamp;
            _insertRalveRiaCmd.Parameters["$op"].Value = (int)nlc.Op;
            // The id byte arrays are stored as blobs, and null arrays as NULL.
            _insertRalveRiaCmd.Parameters["$journalId"].Value = (object?)nlc.JournalId ?? DBNull.Value;
            _insertRalveRiaCmd.Parameters["$nodeId"].Value = (object?)nlc.NodeId ?? DBNull.Value;
            _insertRalveRiaCmd.Parameters["$sequence"].Value = nlc.Sequence.HasValue ? (object)nlc.Sequence.Value : DBNull.Value;
            _insertRalveRiaCmd.Parameters["$parentId"].Value = (object?)nlc.ParentId ?? DBNull.Value;
            _insertRalveRiaCmd.Parameters["$fileId"].Value = nlc.FileId != default ? (long)nlc.FileId : DBNull.Value;
            _insertRalveRiaCmd.Parameters["$extra"].Value = nlc.Extra.HasValue ? (object)nlc.Extra.Value : DBNull.Value;
            _insertRalveRiaCmd.ExecuteNonQuery();
        }

        private void UpsertKnownId(KnownIdEvent kid, SqliteTransaction transaction)
        {
            // A fresh command is built per upsert and bound explicitly to the batch's transaction.
            using var cmd = _connection!.CreateCommand();
            cmd.Transaction = transaction;
            cmd.CommandText = "INSERT OR REPLACE INTO known_ids (name, file_id, timestamp) VALUES ($name, $fileId, $timestamp)";
            cmd.Parameters.AddWithValue("$name", kid.Name);
            cmd.Parameters.AddWithValue("$fileId", (long)kid.FileId);
            cmd.Parameters.AddWithValue("$timestamp", kid.Timestamp);
            cmd.ExecuteNonQuery();
        }

        private void UpsertKnownNodeId(KnownNodeIdEvent knid, SqliteTransaction transaction)
        {
            using var cmd = _connection!.CreateCommand();
            cmd.Transaction = transaction;
            cmd.CommandText = "INSERT OR REPLACE INTO known_node_ids (name, node_id, timestamp) VALUES ($name, $nodeId, $timestamp)";
            cmd.Parameters.AddWithValue("$name", knid.Name);
            cmd.Parameters.AddWithValue("$nodeId", knid.NodeId);
            cmd.Parameters.AddWithValue("$timestamp", knid.Timestamp);
            cmd.ExecuteNonQuery();
        }

        private void TruncateAll(SqliteTransaction transaction)
        {
            // Deletes the rows of all eight tables, including processes, inside the batch's
            // transaction.
            using var cmd = _connection!.CreateCommand();
            cmd.Transaction = transaction;
            cmd.CommandText = """
                DELETE FROM callbacks;
                DELETE FROM renames;
                DELETE FROM journal;
                DELETE FROM own_ops;
                DELETE FROM ralveria;
                DELETE FROM known_ids;
                DELETE FROM known_node_ids;
                DELETE FROM processes;
                """;
            cmd.ExecuteNonQuery();
            // After the process rows are deleted, their cached ids are stale, so the cache is
            // emptied and later names are resolved again.
            _processCache.Clear();
        }

        /// <summary>
        /// Each table is trimmed separately and outside any transaction; the first failure skips
        /// the remaining tables and is logged only at debug level.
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
        /// Tables with 110,000 rows or fewer are left alone; above that, the DbSchema statement
        /// decides which rows to delete.
        /// </summary>
        private void TrimTable(string tableName)
        {
            using var cmd = _connection!.CreateCommand();
            cmd.CommandText = DbSchema.CountTable(tableName);
            var count = Convert.ToInt64(cmd.ExecuteScalar());

            if (count <= 110_000)
            {
                return;
            }

            using var trimCmd = _connection.CreateCommand();
            trimCmd.CommandText = DbSchema.TrimTable(tableName);
            var deleted = trimCmd.ExecuteNonQuery();
            _logger.LogDebug("Trimmed {Deleted} rows from {Table} (was {Count})", deleted, tableName, count);
        }

        /// <summary>
        /// The checks run in a fixed order and the first match wins. Example: changes with
        /// BASIC_INFO and RENAME on attrs with only DIRECTORY give DirBasicInfo. An attribute
        /// change on a reparse point gives DirAttribute whatever the directory flag says. No
        /// matching flag gives Ignored.
        /// </summary>
        internal static JournalTag ClassifyTag(FileJournalChangeType changes, FileAttributesEx attrs)
        {
            var isReparsePoint = attrs.HasFlag(FileAttributesEx.FILE_ATTRIBUTE_REPARSE_POINT);
            var isDir = attrs.HasFlag(FileAttributesEx.FILE_ATTRIBUTE_DIRECTORY);

            if (changes.HasFlag(FileJournalChangeType.FILE_CA_CHANGE_ATTRIBUTE))
            {
                return isReparsePoint ? JournalTag.DirAttribute : JournalTag.FileAttribute;
            }

            if (changes.HasFlag(FileJournalChangeType.FILE_CA_CHANGE_BASIC_INFO_CHANGE) && isReparsePoint)
            {
                return isDir ? JournalTag.DirEncrypted : JournalTag.FileEncrypted;
            }

            if (changes.HasFlag(FileJournalChangeType.FILE_CA_CHANGE_BASIC_INFO_CHANGE))
            {
                return isDir ? JournalTag.DirBasicInfo : JournalTag.FileBasicInfo;
            }

            if (changes.HasFlag(FileJournalChangeType.FILE_CA_CHANGE_COMPRESSION))
            {
                return JournalTag.Compression;
            }

            if (changes.HasFlag(FileJournalChangeType.FILE_CA_CHANGE_EA))
            {
                return JournalTag.ExtraAttributes;
            }

            if (changes.HasFlag(FileJournalChangeType.FILE_CA_CHANGE_RENAME))
            {
                return JournalTag.Rename;
            }

            if (changes.HasFlag(FileJournalChangeType.FILE_CA_CHANGE_TRUNCATION))
            {
                return JournalTag.Truncation;
            }

            if (changes.HasFlag(FileJournalChangeType.FILE_CA_CHANGE_SECURITY))
            {
                return JournalTag.Security;
            }

            return JournalTag.Ignored;
        }

        /// <summary>
        /// UTC ticks taken when the event is logged, so rows carry the logging time rather than the
        /// time they were written.
        /// </summary>
        private static long GetTimestamp() => DateTime.UtcNow.Ticks;
    }
}
