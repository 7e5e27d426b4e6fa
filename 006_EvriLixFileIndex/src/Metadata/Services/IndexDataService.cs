/*
 * Stores a locker's index metadata as an encrypted LiteDB database in a file inside the locker
 * folder. Initialize sets the paths and fetches the index key pair once; the pair is dropped when
 * the user becomes unauthenticated. Save builds a new database in memory from all the given files,
 * seals it with the public key and replaces the file. Load opens the sealed file with the key pair
 * and returns its rows keyed by combined parent path and file name. Both log failures instead of
 * throwing, and a file that cannot be loaded is deleted.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using LiteDB;
using EvriLix.Core.Authentication;
using EvriLix.Core.Contracts.FilesIndex;
using EvriLix.Core.Functional.Cryptography;

using EvriLix.Core.UserSession;
using EvriLix.Data.FileIndex;
using EvriLix.Data.Models;
using EvriLix.FileIndex.Metadata.Models;
using EvriLix.Logging.Interfaces;

using EvriLix.SystemBase;

namespace EvriLix.FileIndex.Metadata.Services
{
    public class IndexDataService : IIndexDataService
    {
        private const string DATABASE_FILE_NAME = ".index";
        private const int BATCH_SIZE = 1000;

        private const string INDEX_COLLECTION_NAME = "dbindex";

        /// <summary>
        /// Lets only one Save build and write the file at a time; Load does not take it.
        /// </summary>
        private readonly SemaphoreSlim _createIndexSemaphore = new SemaphoreSlim(1, 1);

        private readonly IIndexKeysGrpcService _indexKeysService;
        private readonly IMelranexLogger _logger;

        private IndexKeyPair _indexKeyPair;

        private string _lockerPath;
        private string _databasePath;

        public IndexDataService(
            IPersistedAuthenticator persistedAuthenticator,
            IIndexKeysGrpcService indexKeysService,
            IMelranexLogger logger)
        {
            _indexKeysService = indexKeysService;
            _logger = logger;

            // Clearing the pair makes Load and Save return early until Initialize fetches it
            // again.
            persistedAuthenticator.Unauthenticated += (s, e) => _indexKeyPair = null;
        }

        public async Task Initialize(string lockerPath)
        {
            _lockerPath = lockerPath;
            _databasePath = IO.PathCombine(_lockerPath, DATABASE_FILE_NAME);
            // Fetched only when no pair is cached, so later locker activations reuse it.
            _indexKeyPair ??= await _indexKeysService.GetIndexKeyPair();
        }

        public IDictionary<string, DBIndex> Load()
        {
            if (_indexKeyPair == null)
            {
                return new Dictionary<string, DBIndex>();
            }

            try
            {
                byte[] bytes;
                using (var ms = new MemoryStream())
                {
                    using (var fs = IO.Open(_databasePath, FileMode.OpenOrCreate, FileAccess.Read))
                    {
                        if (fs.Length == 0)
                        {
                            return new Dictionary<string, DBIndex>();
                        }

                        fs.CopyTo(ms);
                    }

                    bytes = ms.ToArray();
                }

                // The decrypted bytes are a complete LiteDB database, read from memory through
                // StreamDiskService.
                byte[] decrypted = MySodium.SealDecrypt(bytes, _indexKeyPair.PrivateKey, _indexKeyPair.PublicKey).Value;
                using var stream = new MemoryStream(decrypted);
                using var streamService = new StreamDiskService(stream, false);
                // The password is the private key's string form, the same value Save uses.
                using var dataLiteEngine = new LiteEngine(streamService, _indexKeyPair.PrivateKey.ToString());

                IEnumerable<BsonDocument> allCollection = dataLiteEngine.FindAll(INDEX_COLLECTION_NAME);

                if (allCollection != null && !allCollection.Any())
                {
                    return new Dictionary<string, DBIndex>();
                }

                // Each key is IO.PathCombine(ParentPath, FileName). Two rows giving the same key
                // make ToDictionary throw, which lands in the catch.
                return allCollection
                    .Select(item => BsonMapper.Global.ToObject<DBIndex>(item))
                    .ToDictionary(
                        item => IO.PathCombine(item.ParentPath, item.FileName),
                        item => item);
            }
            catch (Exception e)
            {
                _logger.Error("Error while loading index data", e);
                // Any failure, such as decryption or a corrupt database, deletes the stored file
                // so the next Save starts fresh, and the caller gets an empty index.
                DeleteIndexFile();
                return new Dictionary<string, DBIndex>();
            }
        }

        private void DeleteIndexFile()
        {
            try
            {
                IO.DeleteFile(_databasePath);
            }
            catch (Exception e)
            {
                _logger.Error($"Failed to delete index file", e);
            }
        }

        public async Task Save(IndexFile[] files)
        {
            if (!IO.DirectoryExists(_lockerPath))
            {
                return;
            }

            if (_indexKeyPair is null)
            {
                return;
            }

            await _createIndexSemaphore.WaitAsync();

            try
            {
                // A new database is built each time, so the written file holds exactly the given
                // files and nothing from earlier saves.
                using var ms = new MemoryStream();
                using var streamService = new StreamDiskService(ms, false);
                using var dataLiteEngine = new LiteEngine(streamService, _indexKeyPair.PrivateKey.ToString());

                // Example: 2500 files give Ceiling(2500 / 1000) = 3 batches, covering files 0–999,
                // 1000–1999 and 2000–2499. Each row's Id is its position in the whole array; rows
                // that failed to convert are dropped, leaving their Ids unused.
                for (var i = 0; i < Math.Ceiling(files.Count() / (decimal)BATCH_SIZE); i++)
                {
                    // insert these to index
                    dataLiteEngine.InsertBulk(
                        INDEX_COLLECTION_NAME,
                        files.Skip(i * BATCH_SIZE).Take(BATCH_SIZE).Select((f, index) => GetIndexModel(f, index + (i * BATCH_SIZE))).Where(document => document is not null));
                }

                // Sealed with the public key alone; Load needs both keys to open it.
                var encrypted = MySodium.SealEncrypt(ms.ToArray(), _indexKeyPair.PublicKey);

                // create .index file
                IO.DeleteFile(_databasePath);
                // The old file is deleted just before this because CreateNew fails when the file
                // exists. If writing fails after that, the locker has no index file until a later
                // Save.
                using var fs = IO.Open(_databasePath, FileMode.CreateNew, FileAccess.Write);
                fs.Write(encrypted, 0, encrypted.Length);
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so callers cannot tell whether the index was
                // saved.
                _logger.Error("Error while saving index data", e);
            }
            finally
            {
                _createIndexSemaphore.Release();
            }
        }

        /// <summary>
        /// Maps one IndexFile to a BSON row: ParentPath holds the file's RelativePath, FileName its
        /// NameWithExtension, and CloudId is stored as a string. Returns null when mapping fails.
        /// </summary>
        private BsonDocument GetIndexModel(IndexFile item, int id)
        {
            try
            {
                var dataModel = new DBIndex
                {
                    Id = id,
                    ParentPath = item.RelativePath,
                    FileName = item.NameWithExtension,
                    SizeInBytes = item.SizeInBytes,
                    Icon = item.Icon,
                    ThumbnailSet = item.IsThumbnailSet,
                    ModifiedDate = item.DateModified,
                    CloudId = item.CloudId.ToString(),
                };

                return BsonMapper.Global.ToDocument(dataModel);
            }
            catch (Exception e)
            {
                _logger.Error("Error while converting index data", e);
            }

            return null;
        }
    }
}
