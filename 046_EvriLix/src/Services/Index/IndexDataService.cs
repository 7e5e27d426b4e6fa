/*
 * Persists a locker's file explorer items as an encrypted index file and reads them back.
 * Initialize must run first: it sets the locker and root paths and fetches the index key pair,
 * which stays cached until the current user changes. Save writes every item into an in-memory
 * LiteDB database, seals its bytes with the public key and replaces the file. Load unseals the
 * file with the private key and maps each stored document back to a path-keyed DBIndex. Neither
 * method throws to callers: Load discards a bad file and returns an empty map, and Save only logs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Alphaleonis.Win32.Filesystem;
using LiteDB;
using Melranex.SecureData;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Functional.Cryptography;
using EvriLix.Core.UserSession;
using EvriLix.Data.Contracts;
using EvriLix.FileExplorer.ViewModels;
using EvriLix.FileSystem.Shared.Icons;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.Services.Index.Contracts;
using EvriLix.Services.Index.Models;
using EvriLix.SystemBase;
using EvriLix.SystemBase.Utils;
using File = Alphaleonis.Win32.Filesystem.File;

namespace EvriLix.Services.Index;

[AppScope(Scope.Login, true, AppUsing.AllUI)]
public class IndexDataService : IIndexDataService
{
    private const    string                       DATABASE_FILE_NAME  = ".index";
    private const    int                          BATCH_SIZE          = 1000;
    private const    string                       INDEX_COLLECTION_NAME  = "dbindex";
    private readonly CurrentUser                  _currentUser;
    private readonly IIndexKeysService            _indexKeysService;
    private readonly IMelranexLogger                  _logger;
    private          SecureKeyPair?               _indexKeyPair;
    private          string                       _lockerPath;
    private          string                       _rootFolder;
    private          string                       _databasePath;
    /// <summary>
    /// Held during a save; Save skips its work instead of waiting when the semaphore is already
    /// taken, and it is public so other code can share the same lock.
    /// </summary>
    public SemaphoreSlim CreateIndexSemaphore { get; } = new(1, 1);
    
    public IndexDataService(CurrentUser currentUser, IIndexKeysService indexKeysService, IMelranexLogger logger)
    {
        _currentUser = currentUser;
        _indexKeysService = indexKeysService;
        _logger = logger;
        // Dropping the cached key pair on user change makes the next Initialize fetch the new
        // user's keys; until then Load returns empty and Save does nothing.
        _currentUser.UserChanged += (_, _) =>
        {
            _indexKeyPair = null;
        };
    }

    public async Task Initialize(string lockerPath, string rootFolder)
    {
        _lockerPath = lockerPath;
        _rootFolder = rootFolder;
        _databasePath = IO.PathCombine(_lockerPath, DATABASE_FILE_NAME);
        
        if (_indexKeyPair is null)
        {
            _indexKeyPair = await _indexKeysService.GetIndexKeyPair();
        }
    }

    public IDictionary<string, DBIndex> Load() {
        // Without keys nothing can be decrypted, so an uninitialized service reports an empty
        // index.
        if (_indexKeyPair is null)
        {
            return new Dictionary<string, DBIndex>();
        }
        
        try
        {
            using FileStream databaseStream = IO.Open(_databasePath, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Read);

            
            // An empty file, such as one just created by OpenOrCreate, yields an empty index.
            if (databaseStream.Length == 0)
            {
                return new Dictionary<string, DBIndex>();
            }

            using MemoryStream encryptedStream = new();
            databaseStream.CopyTo(encryptedStream);
            encryptedStream.Flush();
            
            Result<byte[]> encryptedIndex;
            // The secure private key buffer is disposed as soon as the decrypt call returns.
            using (SecureByteArray privateKey = _indexKeyPair.PrivateKey.GetSecureByteArray(true))
            {
                encryptedIndex = MySodium.SealDecrypt(encryptedStream.ToArray(), privateKey.Buffer, _indexKeyPair.PublicKey);
            }

            using MemoryStream decryptedStream = new(encryptedIndex.Value);
            using StreamDiskService streamService = new(decryptedStream, false);
            
            // The plaintext is opened as a LiteDB database in memory, with the private key's
            // string form as its password, matching what Save uses.
            using var db = new LiteEngine(streamService, _indexKeyPair.PrivateKey.ToString());
            
            IEnumerable<BsonDocument> queryResult = db.FindAll(INDEX_COLLECTION_NAME);
            if (queryResult is not null && !queryResult.Any())
            {
                return new Dictionary<string, DBIndex>();
            }
            
            // Keys are full paths joining the root folder, stored parent path and file name: root
            // C:\L, parent Docs and name a.txt give C:\L\Docs\a.txt. Two documents with the same
            // path make ToDictionary throw, and the catch below then discards the index.
            return queryResult.Select(item => LiteDB.BsonMapper.Global.ToObject<DBIndex>(item))
                              .ToDictionary(item => IO.PathCombine(_rootFolder, item.ParentPath, item.FileName), item => item);
        }
        catch (Exception exception)
        {
            // Any failure, such as a locked file, failed decryption or bad data, logs the lock
            // holders when it is an IOException, deletes the index file and returns empty, so the
            // next Save rebuilds the index from scratch.
            LogProcessLockingDatabaseIfApplicable(exception);
            _logger.Error($"Error while loading index data", exception, MelranexLoggerScope.Project);
            DeleteIndexFile();
            return new Dictionary<string, DBIndex>();
        }
    }

    private void LogProcessLockingDatabaseIfApplicable(Exception ex) {
        if (ex is IOException) {
            LogLockingProcessSafe();
        }
    }

    private void LogLockingProcessSafe()
    {
        // Formats a process as its name and id, for example explorer (1234).
        string ProcessToString(Process p)
        {
            return $"{p.ProcessName} ({p.Id})";
        }

        // Lock diagnostics are best effort; any error here is swallowed so it cannot hide the
        // original exception being logged.
        try
        {
            var processesLockingDatabase =
                File.GetProcessForFileLock(_databasePath).Select(ProcessToString).ToList();

            string currentProcess = ProcessToString(Process.GetCurrentProcess());
            if (processesLockingDatabase.Any())
            {
                _logger.Error($"Database file is locked by another process: {string.Join(", ", processesLockingDatabase)}. Current process: {currentProcess}",
                    null, MelranexLoggerScope.Project);
            }
        }
        catch (Exception)
        {
            // Log ignored
        }
    }

    private void DeleteIndexFile()
    {
        // Deletion errors are logged, not thrown, so Load can still return its empty result.
        try
        {
            IO.DeleteFile(_databasePath);
        }
        catch (Exception exception)
        {
            LogProcessLockingDatabaseIfApplicable(exception);
            _logger.Error($"Failed to delete index file", exception, MelranexLoggerScope.Project);
        }
    }

    public async Task Save(FileExplorerItem[] files)
    {
        // Skips the save when the locker folder is gone, the keys are not loaded, or another save
        // holds the semaphore; a concurrent call is dropped, not queued.
        if (!IO.DirectoryExists(_lockerPath) || CreateIndexSemaphore.CurrentCount < 1 || _indexKeyPair is null)
        {
            return;
        }

        await CreateIndexSemaphore.WaitAsync();

        try
        {
            using MemoryStream memoryStream = new();
            using StreamDiskService streamService = new(memoryStream, false);
            using var db = new LiteEngine(streamService, _indexKeyPair.PrivateKey.ToString());
            // Items are inserted in batches of BATCH_SIZE: 2500 items give Math.Ceiling(2.5) = 3
            // batches of 1000, 1000 and 500. An empty array runs no batches.
            for (int i = 0; i < Math.Ceiling(files.Count() / (decimal)BATCH_SIZE); i++)
            {
                db.InsertBulk(INDEX_COLLECTION_NAME, files
                                                .Skip(i * BATCH_SIZE)
                                                .Take(BATCH_SIZE)
                                                .Select((f, index) => GetIndexModel(f, index + i * BATCH_SIZE))
                                                .Where(document => document is not null));
            }

            // The whole database image is sealed with the public key only; reading it back needs
            // the private key, as Load does.
            var secureData = MySodium.SealEncrypt(memoryStream.ToArray(), _indexKeyPair.PublicKey);
            // The old file is deleted first because opening with CreateNew fails if the file still
            // exists.
            IO.DeleteFile(_databasePath);
            using FileStream databaseStream = IO.Open(_databasePath, System.IO.FileMode.CreateNew, System.IO.FileAccess.Write);
            databaseStream.Write(secureData, 0, secureData.Length);
        }
        catch (Exception exception)
        {
            // Errors are only logged; Load later treats a missing or empty file as an empty index.
            LogProcessLockingDatabaseIfApplicable(exception);
            _logger.Error($"Error while saving index data", exception, MelranexLoggerScope.Project);
        }
        finally
        {
            // Released in finally so a failed save never blocks later saves.
            CreateIndexSemaphore.Release();
        }
    }
    
    /// <summary>
    /// Maps one item to a BSON document. The icon is encoded with a PNG encoder and the cloud id is
    /// passed through ToStringOrNullIfEmpty. Any conversion error is logged and yields null, which
    /// Save drops.
    /// </summary>
    private BsonDocument GetIndexModel(FileExplorerItem item, int id)
    {
        try {
            var model = new DBIndex
            {
                Id             = id,
                ParentPath     = item.RelativePath,
                FileName       = item.NameWithExtension,
                SizeInBytes    = item.SizeInBytes,
                ItemSize       = item.ItemSize,
                Icon           = IconManager.EncodeImage(item.Icon, new PngBitmapEncoder()),
                ThumbnailSet   = item.ThumbnailSet,
                ModifiedDate   = item.DateModified,
                CloudId        = item.CloudId.ToStringOrNullIfEmpty(),
                ShareViaLinkData = item.ShareFileViaLinkData
            };

            var dbObject = LiteDB.BsonMapper.Global.ToDocument(model);
            return dbObject;
        }
        catch (Exception exception)
        {
            _logger.Error($"Error while converting index data", exception, MelranexLoggerScope.Project);
        }

        return null;
    }
}
