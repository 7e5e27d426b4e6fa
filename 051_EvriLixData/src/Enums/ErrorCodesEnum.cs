/*
 * Defines the numeric error codes the program reports. Most members are paired, through a
 * LocalizedDescription attribute, with a description name and the Strings type from the Languages
 * namespace. Codes fall into runs that begin at an explicit value, from 10000 to 80000 in steps of
 * 10000, and each later member of a run takes the value before it plus one. Many codes share one
 * description name, so those codes differ only in their number and member name, not in their
 * description. A few members carry no attribute at all, and zero is kept for the unset state.
 */
using EvriLix.Data.Attributes;
using EvriLix.Data.Languages;

namespace EvriLix.Data.Enums
{
    /// <summary>
    /// No underlying type is given, so the enum is backed by int, which holds the largest codes
    /// here with room to spare. C# lets any int be cast to this type, even a number no member
    /// defines. Such a value prints as its digits from ToString, and Enum.IsDefined is the check
    /// that tells it apart from a real code.
    /// </summary>
    public enum ErrorCodesEnum
    {
        /// <summary>
        /// Zero is the default of every enum type, so a field, an array slot or
        /// default(ErrorCodesEnum) that was never assigned reads as this member. Unlike most codes
        /// that follow, it has no LocalizedDescription.
        /// </summary>
        ERR_UNINITIALIZED = 0,
        
        /// <summary>
        /// The explicit 10000 opens the first run. The members after it have no initializer, so
        /// each counts up by one from here until the explicit 20000 further down.
        /// </summary>
        [LocalizedDescription("BlacklistedError", typeof(Strings))]
        ERR_FILE_IS_BLACKLISTED = 10000,

        /// <summary>
        /// Gets 10001 from its position alone, and ERR_FILE_IS_IGNORED below gets 10002. Inserting
        /// a member anywhere above it in this run would make it 10002 and shift every implicit
        /// value after the insertion point, so anything that stored or compared the raw numbers
        /// would see changed codes. Adding members at the end of a run leaves existing numbers as
        /// they are.
        /// </summary>
        [LocalizedDescription("FileTypeNotSupported", typeof(Strings))]
        ERR_FILE_IS_SYMLINK,

        [LocalizedDescription("FileNamePatternNotSupported", typeof(Strings))]
        ERR_FILE_IS_IGNORED,

        /// <summary>
        /// The checks for a trailing dot, invalid characters, reserved names, a trailing space and
        /// excessive length each have their own code and their own description name. Most later
        /// groups instead share one name across many codes.
        /// </summary>
        [LocalizedDescription("CannotSyncFileNameWithADot", typeof(Strings))]
        ERR_FILE_NAME_ENDS_WITH_DOT,

        [LocalizedDescription("FileNameContainsInvalidCharacters", typeof(Strings))]
        ERR_FILE_CONTAINS_INVALID_CHARECTERS,

        [LocalizedDescription("FileNameIsReserved", typeof(Strings))]
        ERR_FILE_NAME_IS_RESERVED_KEYWORD,

        [LocalizedDescription("FileNameHasATrailingSpace", typeof(Strings))]
        ERR_FILE_CONTAINS_TRAILING_SPACE,

        [LocalizedDescription("FileNameIsTooLong", typeof(Strings))]
        ERR_FILE_NAME_IS_TOO_LONG,

        /// <summary>
        /// The hidden-file case is kept apart from ERR_FILE_IS_IGNORED above: the two have separate
        /// numbers and point at different description names.
        /// </summary>
        [LocalizedDescription("FileIsHidden", typeof(Strings))]
        ERR_FILE_IS_IGNORED_BECAUSE_IT_IS_HIDDEN,

        /// <summary>
        /// A directory nesting limit is reported with the DestinationPathIsTooLong name, not the
        /// FileNameIsTooLong name of ERR_FILE_NAME_IS_TOO_LONG above. The two length problems
        /// therefore stay distinct in both code and description.
        /// </summary>
        [LocalizedDescription("DestinationPathIsTooLong", typeof(Strings))]
        ERR_DIRECTORY_TOO_DEEP,

        [LocalizedDescription("FileNameNotSupported", typeof(Strings))]
        ERR_FILE_NAME_COULD_NOT_BE_ENCODED,

        [LocalizedDescription("FileConflict", typeof(Strings))]
        ERR_FILE_IS_CONFLICTED,

        /// <summary>
        /// DefaultSyncError, used here for the first time, is shared by many codes across several
        /// runs. Every code that carries it maps to the same description, so only the number tells
        /// ERR_STAT_FAILED apart from, for example, ERR_REMOTE_UPLOAD_FAILED.
        /// </summary>
        [LocalizedDescription("DefaultSyncError", typeof(Strings))]
        ERR_STAT_FAILED,

        /// <summary>
        /// FileNamesLocalAndOnCloudDoNotMatch is shared with ERR_FILE_NAME_CLASH_DETECTED and with
        /// the two refusals, to create a directory or to rename a file, caused by a name clash. The
        /// refusal to delete for the same reason uses a different name.
        /// </summary>
        [LocalizedDescription("FileNamesLocalAndOnCloudDoNotMatch", typeof(Strings))]
        ERR_CASE_CLASH_ERROR,
        
        /// <summary>
        /// Discovery and storage outages share CannotReachServerError with each other and with
        /// ERR_FAILED_TO_CONNECT_TO_SERVER in the 60000 run. Three codes from different runs
        /// therefore resolve to one description.
        /// </summary>
        [LocalizedDescription("CannotReachServerError", typeof(Strings))]
        ERR_SERVER_UNAVAILABLE_DURING_DISCOVERY,

        [LocalizedDescription("CannotReachServerError", typeof(Strings))]
        ERR_SERVER_STORAGE_UNAVAILABLE,

        [LocalizedDescription("CannotSyncRelaunchApp", typeof(Strings))]
        ERR_NO_SYNC_DIRECTORY,

        /// <summary>
        /// LowDiskSpaceError is also paired with both download limit codes, the soft one and the
        /// hard one. A local disk shortage and either limit give the same description while keeping
        /// separate numbers.
        /// </summary>
        [LocalizedDescription("LowDiskSpaceError", typeof(Strings))]
        ERR_TOO_LOW_DISK_SPACE,

        /// <summary>
        /// NotEnoughSpaceOnCloud covers this quota code, the per-folder quota code and
        /// ERR_SERVER_INDICATED_EXCESS_QUOTA_USAGE, all in this run.
        /// </summary>
        [LocalizedDescription("NotEnoughSpaceOnCloud", typeof(Strings))]
        ERR_USER_QUOTA_EXCEEDED,

        /// <summary>
        /// UnknownErrorTryAgain appears here and again on ERR_UNKNOWN_ERROR_OCCURED. It is a
        /// separate name from DefaultSyncError and UnexpectedSyncError, which most other failures
        /// use.
        /// </summary>
        [LocalizedDescription("UnknownErrorTryAgain", typeof(Strings))]
        ERR_UNKNOWN_CSYNC_ERROR_OCCURED,

        /// <summary>
        /// The three permission failures, for a subdirectory, a parent directory and a file, share
        /// one description. Which object was refused is carried only by the code.
        /// </summary>
        [LocalizedDescription("PermissionDeniedCheckPermissions", typeof(Strings))]
        ERR_PERMISSION_DENIED_TO_CREATE_SUBDIRECTORY,

        [LocalizedDescription("PermissionDeniedCheckPermissions", typeof(Strings))]
        ERR_PERMISSION_DENIED_TO_CREATE_PARENT_DIRECTORY,

        [LocalizedDescription("PermissionDeniedCheckPermissions", typeof(Strings))]
        ERR_PERMISSION_DENIED_TO_CREATE_FILE,

        /// <summary>
        /// A read-only remote file and a rename blocked by a read-only destination share
        /// CannotSyncReadOnly. A rename blocked by a read-only source gets CannotRenameReadOnly, so
        /// source and destination differ in description as well as in number.
        /// </summary>
        [LocalizedDescription("CannotSyncReadOnly", typeof(Strings))]
        ERR_FILE_IS_READ_ONLY_ON_REMOTE,
        
        /// <summary>
        /// Deleting a file and deleting a child file are separate codes that share one description.
        /// </summary>
        [LocalizedDescription("CannotDeleteTryAgain", typeof(Strings))]
        ERR_FORBIDDEN_TO_DELETE_FILE,

        [LocalizedDescription("CannotDeleteTryAgain", typeof(Strings))]
        ERR_FORBIDDEN_TO_DELETE_CHILD_FILE,

        /// <summary>
        /// SharedDirRemovedContactSupport is paired with this member only.
        /// </summary>
        [LocalizedDescription("SharedDirRemovedContactSupport", typeof(Strings))]
        ERR_SHARED_DIRECTORY_HAS_BEEN_REMOVED,

        [LocalizedDescription("CannotRenameReadOnly", typeof(Strings))]
        ERR_RENAME_NOT_ALLOWED_DUE_READ_ONLY_SOURCE,

        [LocalizedDescription("CannotSyncReadOnly", typeof(Strings))]
        ERR_RENAME_NOT_ALLOWED_DUE_READ_ONLY_DESTINATION,

        /// <summary>
        /// Open failures and read failures each have a description of their own, ahead of the
        /// upload-time codes that follow.
        /// </summary>
        [LocalizedDescription("CannotOpenFileTryAgain", typeof(Strings))]
        ERR_FAILED_TO_OPEN_FILE,

        [LocalizedDescription("CannotReadFileDataTryAgain", typeof(Strings))]
        ERR_FAILED_TO_READ_DATA_FROM_FILE,

        /// <summary>
        /// TryAgainOrContactSupport, first used here, recurs on several encryption, thumbnail and
        /// icon codes, and on ERR_NPI_TRANSACTION_FAILED and ERR_NPI_GENERAL_FAILURE in the 60000
        /// run.
        /// </summary>
        [LocalizedDescription("TryAgainOrContactSupport", typeof(Strings))]
        ERR_ASYNCHRONOUS_PUT_IS_NOT_SUPPORTED,

        /// <summary>
        /// A file deleted during upload and a file changed during upload each have a description of
        /// their own.
        /// </summary>
        [LocalizedDescription("FileWasDeletedDuringUpload", typeof(Strings))]
        ERR_FILE_REMOVED_DURING_UPLOAD,

        [LocalizedDescription("FileWasModifiedDuringUpload", typeof(Strings))]
        ERR_FILE_CHANGED_DURING_UPLOAD,

        [LocalizedDescription("NotEnoughSpaceOnCloud", typeof(Strings))]
        ERR_USER_FOLDER_QUOTA_EXCEEDED,

        /// <summary>
        /// Four server-side upload problems share ServerErrorTryAgain: a rejected upload, an
        /// unsupported local mtime, a missing file id and a missing ETag for a chunked upload. The
        /// empty download response further down uses the same name.
        /// </summary>
        [LocalizedDescription("ServerErrorTryAgain", typeof(Strings))]
        ERR_SERVER_REJECTED_UPLOAD,

        [LocalizedDescription("ServerErrorTryAgain", typeof(Strings))]
        ERR_SERVER_DOES_NOT_SUPPORT_LOCAL_MTIME,

        [LocalizedDescription("ServerErrorTryAgain", typeof(Strings))]
        ERR_NO_FILE_ID_FOR_UPLOAD,

        [LocalizedDescription("FileNamesLocalAndOnCloudDoNotMatch", typeof(Strings))]
        ERR_FILE_NAME_CLASH_DETECTED,

        [LocalizedDescription("ServerErrorTryAgain", typeof(Strings))]
        ERR_NO_ETAG_FOR_CHUNKED_UPLOAD,

        [LocalizedDescription("LowDiskSpaceError", typeof(Strings))]
        ERR_DOWNLOAD_WOULD_REDUCE_FREE_DISK_SPACE_BELOW_SOFT_LIMIT,

        [LocalizedDescription("LowDiskSpaceError", typeof(Strings))]
        ERR_DOWNLOAD_WOULD_REDUCE_FREE_DISK_SPACE_BELOW_HARD_LIMIT,

        /// <summary>
        /// A mismatched content length, a truncated response and a checksum mismatch share
        /// DefaultSyncError. The empty download response between them uses ServerErrorTryAgain, so
        /// it is the only one of these four download-content codes with a different description.
        /// </summary>
        [LocalizedDescription("DefaultSyncError", typeof(Strings))]
        ERR_CONTENT_LENGTH_AND_PAYLOAD_SIZE_MISMATCH,

        [LocalizedDescription("DefaultSyncError", typeof(Strings))]
        ERR_GET_RESPONSE_FOR_FILE_DOWNLOAD_IS_TRUNCATED,

        [LocalizedDescription("ServerErrorTryAgain", typeof(Strings))]
        ERR_EMPTY_GET_RESPONSE_FOR_FILE_DOWNLOAD,

        [LocalizedDescription("DefaultSyncError", typeof(Strings))]
        ERR_TRANSMISSION_CHECKSUM_MISMATCH_FOR_DOWNLOADED_FILE,

        /// <summary>
        /// Conflict-directory creation failures use CannotCreateDirError, both here and for the
        /// local conflict directory below. A conflict file that cannot be created gets
        /// CannotCreateFileTryAgain instead.
        /// </summary>
        [LocalizedDescription("CannotCreateDirError", typeof(Strings))]
        ERR_FAILED_TO_CREATE_CONFLICT_DIRECTORY,

        [LocalizedDescription("CannotCreateFileTryAgain", typeof(Strings))]
        ERR_FAILED_TO_CREATE_CONFLICT_FILE,

        [LocalizedDescription("DefaultSyncError", typeof(Strings))]
        ERR_FILE_CHANGED_SINCE_DISCOVERY,

        [LocalizedDescription("DefaultSyncError", typeof(Strings))]
        ERR_FAILED_TO_RENAME_DOWNLOADED_FILE,

        /// <summary>
        /// Refusing to delete a local file over a name clash is paired with
        /// CannotLocateFileForDeletion. The matching refusals to create or rename use
        /// FileNamesLocalAndOnCloudDoNotMatch instead.
        /// </summary>
        [LocalizedDescription("CannotLocateFileForDeletion", typeof(Strings))]
        ERR_REFUSING_TO_DELETE_LOCAL_FILE_DUE_TO_NAME_CLASH,

        [LocalizedDescription("DefaultSyncError", typeof(Strings))]
        ERR_FAILED_TO_MOVE_LOCAL_FILE_TO_TRASH,

        [LocalizedDescription("DefaultSyncError", typeof(Strings))]
        ERR_FAILED_TO_REMOVE_LOCAL_DIRECTORY,

        [LocalizedDescription("DefaultSyncError", typeof(Strings))]
        ERR_FAILED_TO_REMOVE_LOCAL_FILE,

        [LocalizedDescription("DefaultSyncError", typeof(Strings))]
        ERR_FAILED_TO_REMOVE_DIRECTORY_BEFORE_MKDIR,

        [LocalizedDescription("CannotCreateDirError", typeof(Strings))]
        ERR_FAILED_TO_CREATE_LOCAL_CONFLICT_DIRECTORY,

        [LocalizedDescription("FileNamesLocalAndOnCloudDoNotMatch", typeof(Strings))]
        ERR_REFUSING_TO_CREATE_LOCAL_DIRECTORY_DUE_TO_NAME_CLASH,

        [LocalizedDescription("DefaultSyncError", typeof(Strings))]
        ERR_FAILED_TO_CREATE_LOCAL_DIRECTORY,

        [LocalizedDescription("FileNamesLocalAndOnCloudDoNotMatch", typeof(Strings))]
        ERR_REFUSING_TO_RENAME_LOCAL_FILE_DUE_TO_NAME_CLASH,

        [LocalizedDescription("DefaultSyncError", typeof(Strings))]
        ERR_FAILED_TO_RENAME_LOCAL_FILE,

        /// <summary>
        /// The missing date header, the user-metadata download failure and the encrypted discovery
        /// update failure all fall back to DefaultSyncError.
        /// </summary>
        [LocalizedDescription("DefaultSyncError", typeof(Strings))]
        ERR_MISSING_DATE_HEADER_WHILE_LISTING_RESOURCES_WITH_TIMESTAMP,

        [LocalizedDescription("DefaultSyncError", typeof(Strings))]
        ERR_UNKNOWN_ERROR_OCCURED_DURING_DOWNLOADING_OF_USER_METADATA,

        [LocalizedDescription("DefaultSyncError", typeof(Strings))]
        ERR_CSYNC_UPDATE_FAILED_FOR_ENCRYPTED_DISCOVERY,

        [LocalizedDescription("UnknownErrorTryAgain", typeof(Strings))]
        ERR_UNKNOWN_ERROR_OCCURED,

        /// <summary>
        /// Locker metadata that cannot be parsed gets DefaultSyncError. The structural checks that
        /// follow (not an object, no name, no version) get UnexpectedSyncError. The description
        /// therefore differs between a parse failure and a document that parses but is incomplete.
        /// </summary>
        [LocalizedDescription("DefaultSyncError", typeof(Strings))]
        ERR_FAILED_TO_PARSE_LOCKER_METADATA,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_LOCKER_METADATA_IS_NOT_A_JSON_OBJECT,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_LOCKER_METADATA_HAS_NO_NAME,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_LOCKER_METADATA_HAS_NO_VERSION,

        /// <summary>
        /// LockerVersionOutOfDate belongs to this member only. ERR_LOCKER_VERSION_IS_NOT_VALID in
        /// the 80000 run is a different member, with a different number and the UnexpectedSyncError
        /// description, so the two version checks must not be confused when matching codes.
        /// </summary>
        [LocalizedDescription("LockerVersionOutOfDate", typeof(Strings))]
        ERR_LOCKER_VERSION_IS_INVALID,

        [LocalizedDescription("DefaultSyncError", typeof(Strings))]
        ERR_POST_UPLOAD_HOOK_CALLED_WITHOUT_PRE_UPLOAD_HOOK,

        /// <summary>
        /// Encrypting V1 metadata or a V1 file, and decrypting a downloaded V1 file, use
        /// TryAgainOrContactSupport. Prepending metadata to an encrypted file uses
        /// DefaultSyncError.
        /// </summary>
        [LocalizedDescription("TryAgainOrContactSupport", typeof(Strings))]
        ERR_FAILED_TO_ENCRYPT_V1_METADATA,

        [LocalizedDescription("DefaultSyncError", typeof(Strings))]
        ERR_FAILED_TO_PREPEND_ENCRYPTED_FILE_WITH_METADATA,

        [LocalizedDescription("TryAgainOrContactSupport", typeof(Strings))]
        ERR_FAILED_TO_ENCRYPT_V1_FILE,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_FIND_DOWNLOADED_NODE_IN_DIRECTORY_TREE,

        [LocalizedDescription("TryAgainOrContactSupport", typeof(Strings))]
        ERR_FAILED_TO_RENAME_DECRYPTED_V2_FILE,

        [LocalizedDescription("TryAgainOrContactSupport", typeof(Strings))]
        ERR_FAILED_TO_DECRYPT_DONWLOADED_V1_FILE,

        /// <summary>
        /// The JSON and base64 shape checks from here on each name their exact problem in the
        /// member name, but all of them share UnexpectedSyncError.
        /// </summary>
        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_MISSING_JSON_STRING_KEY,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_JSON_VALUE_IS_NOT_A_STRING,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_MISSING_JSON_INTEGER_KEY,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_JSON_VALUE_IS_NOT_A_NUMBER,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_BASE64_STRING_IS_EMPTY,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_UNEXPECTED_BASE64_LENGTH,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_BASE64_ENCODED_BYTE_ARRAY_IS_MISSING_OR_NOT_OF_STRING_TYPE,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_BASE64_ARRAY_ENTRY_IS_NOT_A_STRING,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_DECODE_BASE64_ARRAY_ENTRY,

        [LocalizedDescription("TryAgainOrContactSupport", typeof(Strings))]
        ERR_FAILED_TO_WRITE_TO_DEVICE_AFTER_CRYPTO_OPERATION,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_PARSE_ENCRYPTED_JSON,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_ENCRYPTED_METADATA_IS_NOT_AN_OBJECT,

        /// <summary>
        /// MissingDecryptionKeyError is paired with this member alone. It sits between parse and
        /// cipher-text codes that all use UnexpectedSyncError.
        /// </summary>
        [LocalizedDescription("MissingDecryptionKeyError", typeof(Strings))]
        ERR_NO_VALID_KEY_FOUND_FOR_DECRYPTION,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_CIPHER_TEXT_IS_NOT_A_STRING,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_DECODE_CIPHER_TEXT,

        [LocalizedDescription("DefaultSyncError", typeof(Strings))]
        ERR_STANDARD_EXCEPTION_OCCURED,

        /// <summary>
        /// Invalid credentials and invalid capabilities both map to SessionExpiredLoginAgain.
        /// </summary>
        [LocalizedDescription("SessionExpiredLoginAgain", typeof(Strings))]
        ERR_INVALID_CREDENTIALS,

        [LocalizedDescription("SessionExpiredLoginAgain", typeof(Strings))]
        ERR_INVALID_CAPABILITIES_RECEIVED,

        [LocalizedDescription("DefaultSyncError", typeof(Strings))]
        ERR_LSCOL_DID_NOT_RETURN_RESULT,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_REQUESTED_TO_CREATE_LOCKER_REMOTELY_WHICH_IS_NOT_FOUND_IN_LOCAL_LIST,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_REQUESTED_TO_RENAME_LOCKER_REMOTELY_WHICH_DOES_NOT_EXIST,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_INITIALIZE_ACCOUNT_INFO,

        /// <summary>
        /// The unknown-command, missing-command and unknown-option codes share UnexpectedSyncError
        /// with the argument checks of the 80000 run.
        /// </summary>
        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_UNKNOWN_COMMAND,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_COMMAND_NOT_SPECIFIED,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_UNKNOWN_OPTION,

        [LocalizedDescription("DefaultSyncError", typeof(Strings))]
        ERR_DIRECTORY_CHANGED_SINCE_DISCOVERY,

        /// <summary>
        /// The three abort codes (timeout, empty propagator and failed abort) are separate numbers
        /// that share one description.
        /// </summary>
        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_ABORT_TIMEOUT_OCCURED,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_ABORTING_EMPTY_PROPAGATOR,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_ABORT_PROPAGATION,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_SELECTIVE_SYNC_UUID_POINTS_TO_DIRECTORY,

        [LocalizedDescription("NotEnoughSpaceOnCloud", typeof(Strings))]
        ERR_SERVER_INDICATED_EXCESS_QUOTA_USAGE,

        /// <summary>
        /// Offloading an item missing from the list, or one that does not exist, uses
        /// UnexpectedSyncError. Offloading a modified or unsynced file uses DefaultSyncError.
        /// </summary>
        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_MTIME_NOT_FOUND_IN_OFFLOAD_LIST,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_ATTEMPTED_TO_OFFLOAD_NON_EXISTING_ITEM,

        [LocalizedDescription("DefaultSyncError", typeof(Strings))]
        ERR_ATTEMPTED_TO_OFFLOAD_MODIFIED_FILE,

        [LocalizedDescription("DefaultSyncError", typeof(Strings))]
        ERR_REFUSING_TO_OFFLOAD_UNSYNCED_FILE,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_PARSE_CLSID,

        /// <summary>
        /// The thumbnail and icon codes from here to ERR_FAILED_TO_ADD_THUMBNAIL_TO_LIST mix three
        /// descriptions. TryAgainOrContactSupport covers several generate, create and save steps,
        /// and UnexpectedSyncError covers most setup and parsing steps. DefaultSyncError covers
        /// icon lookup, lock, unlock, handle deletion and list insertion.
        /// </summary>
        [LocalizedDescription("TryAgainOrContactSupport", typeof(Strings))]
        ERR_FAILED_TO_SAVE_THUMBNAIL_TO_STREAM,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_GENERATED_THUMBNAIL_IS_TO_LARGE,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_GET_FILE_ICON_INFO,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_LIST_FILE_ICONS,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_EXTRACT_ICON_FROM_LIST,

        [LocalizedDescription("TryAgainOrContactSupport", typeof(Strings))]
        ERR_FAILED_TO_GENERATE_ICON_PREVIEW,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_INIT_COM_LIBRARY,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_INIT_SHELL_ITEM_OBJECT,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_BIND_TO_THUMBNAIL_PROVIDER,

        [LocalizedDescription("TryAgainOrContactSupport", typeof(Strings))]
        ERR_FAILED_TO_GENERATE_THUMBNAIL_PREVIEW,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_GET_DEFAULT_FILE_ICON,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_CREATE_DEFAULT_FILE_ICON_IMAGE,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_GET_COLOR_DEFAULT_FILE_ICON_IMAGE,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_RESIZE_DEFAULT_FILE_ICON_IMAGE,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_QL_FAILED_TO_GENERATE_THUMBNAIL,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_CREATE_THUMBNAIL_PROPERTIES,

        [LocalizedDescription("TryAgainOrContactSupport", typeof(Strings))]
        ERR_FAILED_TO_CREATE_THUMBNAIL_DATA,

        [LocalizedDescription("TryAgainOrContactSupport", typeof(Strings))]
        ERR_FAILED_TO_CREATE_THUMBNAIL_DESTINATION,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_SAVE_THUMBNAIL_TO_DESTINATION,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_ALLOCATE_DEFAULT_ICON_FILE_PATH,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_ALLOCATE_DEFAULT_ICON_FILE_URL,

        /// <summary>
        /// Parsing an icon file's keys, IV, tag and data are four separate codes in that order, and
        /// each uses UnexpectedSyncError.
        /// </summary>
        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_PARSE_ICON_FILE_KEYS,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_PARSE_ICON_FILE_IV,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_PARSE_ICON_FILE_TAG,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_PARSE_ICON_FILE_DATA,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_PROTOBUF_FAILED_TO_PARSE_ICON_LIST,

        [LocalizedDescription("DefaultSyncError", typeof(Strings))]
        ERR_ICON_NOT_FOUND,

        [LocalizedDescription("TryAgainOrContactSupport", typeof(Strings))]
        ERR_FAILED_TO_GENERATE_HICON_FROM_BITMAP,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_CREATE_STREAM_ON_GLOBAL,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_GET_GLOBAL_FROM_STREAM,

        [LocalizedDescription("TryAgainOrContactSupport", typeof(Strings))]
        ERR_GENERATED_THUMBNAIL_SIZE_IS_ZERO,

        [LocalizedDescription("DefaultSyncError", typeof(Strings))]
        ERR_FAILED_TO_LOCK_ICON_IMAGE,

        [LocalizedDescription("DefaultSyncError", typeof(Strings))]
        ERR_FAILED_TO_UNLOCK_ICON_IMAGE,

        [LocalizedDescription("DefaultSyncError", typeof(Strings))]
        ERR_FAILED_TO_DELETE_THUMBNAIL_HANDLE,

        [LocalizedDescription("DefaultSyncError", typeof(Strings))]
        ERR_FAILED_TO_ADD_THUMBNAIL_TO_LIST,

        /// <summary>
        /// JSON conversion, an empty locker response and the NPI not-initialized state share
        /// DefaultSyncError.
        /// </summary>
        [LocalizedDescription("DefaultSyncError", typeof(Strings))]
        ERR_JSON_CONVERSION_ERROR,

        [LocalizedDescription("DefaultSyncError", typeof(Strings))]
        ERR_EMPTY_LOCKER_RESPONSE,

        [LocalizedDescription("DefaultSyncError", typeof(Strings))]
        ERR_NPI_NOT_INITIALIZED,

        [LocalizedDescription("DefaultSyncError", typeof(Strings))]
        ERR_NOT_SUPPORTED_IN_NPI_LOCKERS,

        /// <summary>
        /// This member and the next two carry no LocalizedDescription. They still take the next
        /// numbers in the run, each one more than the member before.
        /// </summary>
        ERR_MISSING_NPAPI_LOCKER_ITEM,

        ERR_LOCKER_ACCESS_NOT_ALLOWED,

        ERR_NOT_OWNER_OF_LOCKER,

        [LocalizedDescription("DefaultSyncError", typeof(Strings))]
        ERR_NPI_LOCKER_ALREADY_MARKED_FOR_DELETION,

        /// <summary>
        /// Like the three members above, it has no attribute, while its neighbours on both sides
        /// have one.
        /// </summary>
        ERR_SHAREE_NOT_FOUND,

        /// <summary>
        /// The pagination, item-id, array and NPI structure checks down to
        /// ERR_UNSUPPORTED_NPI_LOCKER_VERSION all use UnexpectedSyncError.
        /// </summary>
        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_PAGINATION_NUMBER_MISSING,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_JSON_MISSING_ITEM_ID,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_JSON_VALUE_IS_NOT_ARRAY,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_NPI_TREE_NOT_CREATED,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_NPI_MISSING_VALUE_VERSION,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_NPI_ITEM_DOES_NOT_HAVE_AN_OWNER,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_SHARE_LISTING_MALFORMED,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_NPI_ITEM_KEY_MISSING,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_NPI_MISSING_ITEMS_ARRAY,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_NPI_MISSING_SHARER_IDENTITY_KEY_ID,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_NPI_MISSING_ITEM_VERSIONS,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_NON_NPI_TREE_METADATA_OBJECT,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_UNSUPPORTED_NPI_LOCKER_VERSION,

        /// <summary>
        /// The seven members from here to the end of the 10000 run carry no LocalizedDescription.
        /// They still count on, one by one, from ERR_UNSUPPORTED_NPI_LOCKER_VERSION.
        /// </summary>
        ERR_MISSING_JSON_BOOL_KEY,

        ERR_JSON_VALUE_IS_NOT_A_BOOL,

        ERR_LOCK_FILE_INFO_REQUEST_MISSING_FIELDS,

        ERR_LOCK_FILE_INFO_CONVERSION_FAILED,

        ERR_LOCK_OP_UNKNOWN_STATUS_CODE,

        ERR_NPI_ALREADY_INITIALIZED,

        /// <summary>
        /// As the last member before the explicit 20000, it marks where new members of this run can
        /// be added without renumbering anything above. C# accepts two members with equal values,
        /// so if this run ever reached 20000, the overlap would still compile.
        /// </summary>
        ERR_UNSUPPORTED_VERSION_CONVERSION,

        /// <summary>
        /// The explicit 20000 starts the tree-metadata run. ERR_TREE_METADATA_IS_NOT_AN_OBJECT
        /// becomes 20001 and ERR_TREE_METADATA_DOES_NOT_CONTAIN_TREE_VALUE becomes 20002.
        /// </summary>
        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_PARSE_TREE_METADATA = 20000,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_TREE_METADATA_IS_NOT_AN_OBJECT,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_TREE_METADATA_DOES_NOT_CONTAIN_TREE_VALUE,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_TREE_METADATA_CONTAINS_DUBLICATE_NODE_ID,

        /// <summary>
        /// Each missing tree-node field (type, id, url, path, size, modtime, key and IV) has its
        /// own code, and a file node missing its tag has one more.
        /// </summary>
        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_TREE_NODE_HAS_NO_TYPE,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_TREE_NODE_HAS_NO_ID,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_TREE_NODE_HAS_NO_URL,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_TREE_NODE_HAS_NO_PATH,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_TREE_NODE_HAS_NO_SIZE,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_TREE_NODE_HAS_NO_MODTIME,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_TREE_NODE_HAS_NO_KEY,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_TREE_NODE_HAS_NO_IV,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_TREE_FILE_HAS_NO_TAG,

        /// <summary>
        /// Search, move, new nodes, deleting, listing and recycling each have their own
        /// absolute-path code. The number alone therefore shows which operation was refused.
        /// </summary>
        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_ABSOLUTE_PATHS_ARE_NOT_SUPPORTED_IN_TREE_METADATA_FOR_SEARCH,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_NODE_NOT_FOUND,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_ABSOLUTE_PATHS_ARE_NOT_SUPPORTED_IN_TREE_METADATA_FOR_MOVE,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_DESTINATION_PARENT_NODE_NOT_FOUND,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_SOURCE_NODE_NOT_FOUND,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_ABSOLUTE_PATHS_ARE_NOT_SUPPORTED_IN_TREE_METADATA_FOR_NEW_NODES,

        /// <summary>
        /// The duplicate id for a new node and the duplicate node path are codes separate from
        /// ERR_TREE_METADATA_CONTAINS_DUBLICATE_NODE_ID, which appears earlier in this run.
        /// </summary>
        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_DUBLICATE_ID_DETECTED_FOR_NEW_NODE,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_NEW_TREE_NODE_HAS_NO_PARENT,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_NEW_TREE_NODE_PARENT_IS_NOT_A_DIRECTORY,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_ABSOLUTE_PATHS_ARE_NOT_SUPPORTED_IN_TREE_METADATA_FOR_DELETING,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_UNABLE_TO_REMOVE_NON_EXISTANT_NODE,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_ABSOLUTE_PATHS_ARE_NOT_SUPPORTED_IN_TREE_METADATA_FOR_LISTING,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_LIST_PATH_NOT_FOUND,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_SERIALIZED_TREE_METADATA_MISMATCH,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_TREE_IS_NOT_AN_ARRAY_OF_NODES,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_TREE_NODE_IS_NOT_AN_OBJECT,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_DUBLICATE_NODE_PATH_DETECTED,

        /// <summary>
        /// These validation codes cover a node with no parent, a node with a parent reference, a
        /// file node with children and a missing root node.
        /// </summary>
        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_INVALID_TREE_NODE_HAS_NO_PARENT,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_INVALID_TREE_NODE_HAS_PARENT_REFERENCE,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_INVALID_TREE_FILE_NODE_HAS_CHILDREN,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_INVALID_TREE_ROOT_NODE_DOES_NOT_EXIST,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_UUID_MISMATCH_FOR_NODE_BEING_REPLACED,

        /// <summary>
        /// The four icon-reference fields (url, key, IV and tag) follow the same per-field pattern
        /// as the node fields, plus one code for an icons field that is not an object.
        /// </summary>
        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_TREE_ICONS_REF_HAS_NO_URL,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_TREE_ICONS_REF_HAS_NO_KEY,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_TREE_ICONS_REF_HAS_NO_IV,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_TREE_ICONS_REF_HAS_NO_TAG,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_TREE_ICONS_FIELD_IS_NOT_AN_OBJECT,

        /// <summary>
        /// This member and the next carry no LocalizedDescription and close the 20000 run.
        /// </summary>
        ERR_UNABLE_TO_RECYCLE_NON_EXISTANT_NODE,

        ERR_ABSOLUTE_PATHS_ARE_NOT_SUPPORTED_IN_TREE_METADATA_FOR_RECYCLING,

        /// <summary>
        /// The explicit 30000 starts the metadata-database run, and every member in it is paired
        /// with UnexpectedSyncError. ERR_FAILED_TO_RECORD_REMOTE_MOVE_IN_METADATA_DB is 30001.
        /// </summary>
        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_RECORD_DIRECTORY_ENTRY_IN_METADATA_DB = 30000,
        
        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_RECORD_REMOTE_MOVE_IN_METADATA_DB,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_RECORD_REMOTE_MKDIR_IN_METADATA_DB,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_RECORD_DOWNLOAD_IN_METADATA_DB,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_RECORD_UPLOAD_IN_METADATA_DB,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_RECORD_LOCAL_MKDIR_IN_METADATA_DB,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_RECORD_LOCAL_RENAME_IN_METADATA_DB,

        /// <summary>
        /// The replay failures for delayed deletion and delayed update sit between the record codes
        /// and the lockers-table codes.
        /// </summary>
        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_REPLAY_DELAYED_DELETION_OF_METADATA_DB,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_REPLAY_DELAYED_UPDATE_OF_METADATA_DB,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_OPEN_LOCKERS_METADATA_DB,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_CREATE_LOCKERS_TABLE,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_GET_LOCKER_RECORDS_FROM_METADATA_DB,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_WRITE_LOCKER_RECORD_TO_METADATA_DB,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_DELETE_LOCKER_RECORD_TO_METADATA_DB,

        /// <summary>
        /// Only two members make up this run, 40000 and 40001, and both use
        /// TryAgainOrContactSupport.
        /// </summary>
        [LocalizedDescription("TryAgainOrContactSupport", typeof(Strings))]
        ERR_CSYNC_DISCOVERY_FAILED = 40000,
        
        [LocalizedDescription("TryAgainOrContactSupport", typeof(Strings))]
        ERR_CSYNC_RECONCILE_FAILED,

        /// <summary>
        /// The explicit 50000 starts the crypto run, and all its members use UnexpectedSyncError.
        /// ERR_FAILED_TO_CREATE_AES256_ENCRYPTION_CONTEXT is 50001.
        /// </summary>
        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_GENERATE_RANDOM_DATA = 50000,

        /// <summary>
        /// The AES-256 encryption steps follow in order: create the context, initialize it, set the
        /// IV length, set the key and IV, encrypt a block, finalize and get the tag. Decryption
        /// mirrors these steps, with setting the tag and authenticating the plaintext in place of
        /// getting the tag.
        /// </summary>
        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_CREATE_AES256_ENCRYPTION_CONTEXT,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_INITIALIZE_AES256_ENCRYPTION_CONTEXT,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_SET_AES256_IV_LENGTH_FOR_ENCRYPTION,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_SET_AES256_KEY_AND_IV_VALUE_FOR_ENCRYPTION,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_ENCRYPT_AES256_BLOCK,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_FINALIZE_AES256_ENCRYPTION,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_ACQUIRE_AES256_AUTHORIZATION_TAG,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_CREATE_AES256_DECRYPTION_CONTEXT,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_INITIALIZE_AES256_DECRYPTION_CONTEXT,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_SET_AES256_IV_LENGTH_FOR_DECRYPTION,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_SET_AES256_KEY_AND_IV_VALUE_FOR_DECRYPTION,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_DECRYPT_AES256_BLOCK,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_SET_AES256_AUTHORIZATION_TAG,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_AUTHENTICATE_AES256_DECRYPTED_PLAINTEXT,

        /// <summary>
        /// The RSA encryption and decryption codes follow one step pattern: key setup, then
        /// operation setup, padding, OAEP hash and MGF, output size and the operation itself.
        /// </summary>
        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_INITIALIZE_RSA_PUBLIC_KEY,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_INITIALIZE_RSA_ENCRYPTION,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_INITIALIZE_RSA_PADDING,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_INITIALIZE_RSA_OAEP_HASH,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_INITIALIZE_RSA_OAEP_MGF,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_IDENTIFY_RSA_CIPHERTEXT_SIZE,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_ENCRYPT_RSA_PLAINTEXT,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_INITIALIZE_RSA_PRIVATE_KEY,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_INITIALIZE_RSA_DECRYPTION,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_INITIALIZE_RSA_DECRYPTION_PADDING,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_INITIALIZE_RSA_DECRYPTION_OAEP,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_INITIALIZE_RSA_DECRYPTION_MGF,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_IDENTIFY_RSA_PLAINTEXT_SIZE,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_DECRYPT_RSA_CIPHERTEXT,

        /// <summary>
        /// The key-loading codes cover storage setup, parsing and allocation, for the public key
        /// and then the private key. Codes for key generation and PEM encoding follow them.
        /// </summary>
        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_INITIALIZE_RSA_PUBLIC_KEY_STORAGE,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_PARSE_RSA_PUBLIC_KEY,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_ALLOCATE_PUBLIC_KEY,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_INITIALIZE_RSA_PRIVATE_KEY_STORAGE,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_PARSE_RSA_PRIVATE_KEY,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_ALLOCATE_PRIVATE_KEY,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_INITIALIZE_RSA_KEY_GENERATOR,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_SET_RSA_KEYS_LENGTH,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_GENERATE_RSA_KEYS,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_ALLOCATE_STORAGE_FOR_RSA_PRIVATE_KEY,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_ENCODE_RSA_PRIVATE_KEY_IN_PEM_FORMAT,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_ALLOCATE_STORAGE_FOR_RSA_PUBLIC_KEY,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_ENCODE_RSA_PUBLIC_KEY_IN_PEM_FORMAT,

        /// <summary>
        /// The explicit 60000 starts the remote-operation run. ERR_REMOTE_UPLOAD_FAILED is 60001
        /// and ERR_REMOTE_DOWNLOAD_FAILED is 60002.
        /// </summary>
        [LocalizedDescription("DefaultSyncError", typeof(Strings))]
        ERR_REMOTE_DELETE_FAILED = 60000,

        [LocalizedDescription("DefaultSyncError", typeof(Strings))]
        ERR_REMOTE_UPLOAD_FAILED,

        [LocalizedDescription("DefaultSyncError", typeof(Strings))]
        ERR_REMOTE_DOWNLOAD_FAILED,

        [LocalizedDescription("DefaultSyncError", typeof(Strings))]
        ERR_REMOTE_MOVE_FAILED,

        [LocalizedDescription("DefaultSyncError", typeof(Strings))]
        ERR_REMOTE_DIRECTORY_CREATION_FAILED,

        [LocalizedDescription("DefaultSyncError", typeof(Strings))]
        ERR_FAILED_TO_LIST_REMOTE_RESOURCES,

        /// <summary>
        /// Chunked uploads have separate codes for the initial MKCOL and the final MOVE, and both
        /// use DefaultSyncError.
        /// </summary>
        [LocalizedDescription("DefaultSyncError", typeof(Strings))]
        ERR_CHUNKED_UPLOAD_INITIAL_MKCOL_FAILED,

        [LocalizedDescription("DefaultSyncError", typeof(Strings))]
        ERR_CHUNKED_UPLOAD_FINAL_MOVE_FAILED,

        [LocalizedDescription("DefaultSyncError", typeof(Strings))]
        ERR_FAILED_TO_UPDATE_RESOURCE_PROPERTIES,

        [LocalizedDescription("DefaultSyncError", typeof(Strings))]
        ERR_FAILED_TO_DOWNLOAD_TREE_METADATA,

        /// <summary>
        /// Updating tree metadata uses UnexpectedSyncError, while downloading it, just above, uses
        /// DefaultSyncError.
        /// </summary>
        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_UPDATE_TREE_METADATA,

        [LocalizedDescription("DefaultSyncError", typeof(Strings))]
        ERR_FAILED_TO_DOWNLOAD_USER_METADATA_FROM_SERVER,

        [LocalizedDescription("DefaultSyncError", typeof(Strings))]
        ERR_FAILED_TO_DOWNLOAD_RESOURCE_PROPERTIES,

        [LocalizedDescription("CannotReachServerError", typeof(Strings))]
        ERR_FAILED_TO_CONNECT_TO_SERVER,

        [LocalizedDescription("DefaultSyncError", typeof(Strings))]
        ERR_FAILED_TO_DELETE_RESOURCE,

        [LocalizedDescription("DefaultSyncError", typeof(Strings))]
        ERR_FAILED_TO_DOWNLOAD_ICONS_DATA,

        [LocalizedDescription("DefaultSyncError", typeof(Strings))]
        ERR_FAILED_TO_UPDATE_ICONS_DATA,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_UNSUPPORTED_CONTENT_TYPE,

        /// <summary>
        /// NPI transaction failures and NPI general failures share TryAgainOrContactSupport, unlike
        /// most of the remote failures above.
        /// </summary>
        [LocalizedDescription("TryAgainOrContactSupport", typeof(Strings))]
        ERR_NPI_TRANSACTION_FAILED,

        [LocalizedDescription("TryAgainOrContactSupport", typeof(Strings))]
        ERR_NPI_GENERAL_FAILURE,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_LIST_LOCKER_SHARES,

        /// <summary>
        /// Carries no LocalizedDescription and is the last member of the 60000 run.
        /// </summary>
        ERR_LOCK_JOB_FAILED,

        /// <summary>
        /// The explicit 70000 starts the local I/O run. ERR_LOCAL_IO_DIRECTORY_PERMISSION_DENIED is
        /// 70001, ERR_FILE_TOO_LARGE is 70002 and ERR_FAILED_TO_CREATE_METADATA_DB is 70003.
        /// </summary>
        [LocalizedDescription("CheckPermissionsOnLocker", typeof(Strings))]
        ERR_LOCAL_IO_ACCESS_FORBIDDEN = 70000,

        [LocalizedDescription("CheckPermissionsOnFolder", typeof(Strings))]
        ERR_LOCAL_IO_DIRECTORY_PERMISSION_DENIED,

        /// <summary>
        /// Has no LocalizedDescription, although the members on both sides of it have one.
        /// </summary>
        ERR_FILE_TOO_LARGE,

        /// <summary>
        /// Shares CheckPermissionsOnLocker with ERR_LOCAL_IO_ACCESS_FORBIDDEN, while the directory
        /// permission failure uses CheckPermissionsOnFolder.
        /// </summary>
        [LocalizedDescription("CheckPermissionsOnLocker", typeof(Strings))]
        ERR_FAILED_TO_CREATE_METADATA_DB,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_RETREIVE_BLACKLIST_FROM_DB,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_RETREIVE_WHITELIST_FROM_DB,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_OPEN_METADATA_DB,

        /// <summary>
        /// ReadOnlySyncError is paired with this member only.
        /// </summary>
        [LocalizedDescription("ReadOnlySyncError", typeof(Strings))]
        ERR_FILE_MODIFIED_IN_READ_ONLY_MODE,

        /// <summary>
        /// The explicit 80000 starts the input-validation run, and ERR_LOCKER_ID_IS_NOT_VALID is
        /// 80001. Every member from here to the end uses UnexpectedSyncError, so only the number
        /// shows which input was at fault.
        /// </summary>
        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_LOCKER_ID_IS_NOT_SPECIFIED = 80000,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_LOCKER_ID_IS_NOT_VALID,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_DATA_DIRECTORY_IS_NOT_SPECIFIED,

        /// <summary>
        /// The public key and the private key each have two codes: one for a value that is missing
        /// or not valid base64, and one for a value that is not a valid PEM.
        /// </summary>
        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_PUBLIC_KEY_IS_NOT_SPECIFIED_OR_NOT_A_VALID_BASE64,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_PUBLIC_KEY_IS_NOT_A_VALID_PEM,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_PRIVATE_KEY_IS_NOT_SPECIFIED_OR_NOT_A_VALID_BASE64,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_PRIVATE_KEY_IS_NOT_A_VALID_PEM,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_SOURCE_PATH_IS_NOT_SPECIFIED,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_SOURCE_PATH_DOES_NOT_EXIST,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_SOURCE_PATH_IS_NOT_A_DIRECTORY,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_LOAD_EXCLUDE_LIST,

        /// <summary>
        /// A missing URL, username and password have one code each, and the code refusing non-TLS
        /// traffic follows them.
        /// </summary>
        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_URL_IS_NOT_SPECIFIED,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_USERNAME_IS_NOT_SPECIFIED,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_PASSWORD_IS_NOT_SPECIFIED,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_NON_TLS_TRAFFIC_IS_NOT_ALLOWED,

        /// <summary>
        /// Not to be confused with ERR_LOCKER_VERSION_IS_INVALID in the 10000 run, which has a
        /// description name of its own.
        /// </summary>
        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_LOCKER_VERSION_IS_NOT_VALID,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_LOCKER_NAME_IS_NOT_SPECIFIED,

        /// <summary>
        /// The locker-list codes follow the checks in order: parse, list type and object items,
        /// then the id, name and version properties.
        /// </summary>
        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_PARSE_LOCKER_LIST,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_LOCKER_LIST_IS_NOT_LIST_TYPE,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_LOCKER_LIST_ITEM_IS_NOT_AN_OBJECT,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_LOCKER_LIST_ITEM_HAS_NO_ID_PROPERTY,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_LOCKER_LIST_ITEM_ID_IS_INVALID,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_LOCKER_LIST_ITEM_HAS_NO_NAME_PROPERTY,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_LOCKER_LIST_ITEM_HAS_NO_VERSION_PROPERTY,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_LOCKER_LIST_ITEM_HAS_INVALID_VERSION,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_LOCKER_LIST_IS_NOT_SPECIFIED,

        /// <summary>
        /// The selective-sync codes cover an item found in both the onload and offload lists, JSON
        /// parse and shape failures, the id and mtime properties of each item, and base64 decoding
        /// of the list.
        /// </summary>
        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_THE_SAME_ITEM_IN_ONLOAD_AND_OFFLOAD_LISTS,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_PARSE_SELECTIVE_SYNC_LIST_JSON,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_SELECTIVE_SYNC_LIST_IS_NOT_AN_JSON_ARRAY,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_SELECTIVE_SYNC_LIST_ITEM_IS_NOT_AN_JSON_OBJECT,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_SELECTIVE_SYNC_LIST_ITEM_OBJECT_HAS_NO_OR_INVALID_ID_PROPERTY,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_SELECTIVE_SYNC_LIST_ITEM_OBJECT_HAS_NO_OR_INVALID_MTIME_PROPERTY,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_FAILED_TO_BASE64_DECODE_SELECTIVE_SYNC_LIST,

        /// <summary>
        /// The V3 and V1 locker restrictions are separate members: this one, and
        /// ERR_COMMAND_NOT_SUPPORTED_WITH_V1_LOCKERS further down.
        /// </summary>
        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_COMMAND_NOT_SUPPORTED_WITH_V3_LOCKERS,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_SHAREE_UUID_INVALID,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_INVALID_NORDPASS_API_URL_PROVIDED,

        /// <summary>
        /// Reading stdin has one code for a timeout and one for JSON that will not parse.
        /// </summary>
        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_TIMEOUT_READING_STDIN,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_PARSING_STDIN_JSON,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_RECONCILE_LIST_CONTAINS_V3,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_COMMAND_NOT_SUPPORTED_WITH_V1_LOCKERS,

        /// <summary>
        /// The extra-key codes mirror the public and private key checks above, but only for a value
        /// that is missing or not valid base64.
        /// </summary>
        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_EXTRA_PUBLIC_KEY_IS_NOT_SPECIFIED_OR_NOT_A_VALID_BASE64,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_EXTRA_PRIVATE_KEY_IS_NOT_SPECIFIED_OR_NOT_A_VALID_BASE64,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_IDENTITY_KEY_ID_NOT_SUPPLIED,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_MISSING_LOCKER_VERSION,

        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_MISSING_TO_LOCKER_VERSION,

        /// <summary>
        /// This is the last member of the enum. A member added after it takes the next value of the
        /// 80000 run and leaves all existing numbers unchanged.
        /// </summary>
        [LocalizedDescription("UnexpectedSyncError", typeof(Strings))]
        ERR_PARTIAL_B2B_DATA_SUPPLIED,
    }
}
