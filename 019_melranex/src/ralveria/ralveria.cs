/*
 * Declares the share-link data records and the abstract transaction types that native code hands
 * back. Each record stores its constructor arguments unchanged and exposes them only through
 * read-only properties. Each transaction type offers an asynchronous Result, Cancel and a progress
 * listener hook. Managed instances are built from native references through FromCpp and
 * FromCppOpt, which turn an empty reference into null.
 */
using System;
using System.Runtime.CompilerServices;
using ralveria;

namespace ralveria
{
    // record ShareLinkCreationResult
    [Serializable]
    public class ShareLinkCreationResult
    {
        private Uuid _shareLinkId;
        private byte[] _linkSecret;

        public Uuid ShareLinkId { get { return _shareLinkId; } }
        public byte[] LinkSecret { get { return _linkSecret; } }

        /// <summary>
        /// Both values are stored exactly as passed, and the byte array is not copied, so later
        /// changes to the caller's array show through LinkSecret.
        /// </summary>
        public ShareLinkCreationResult(Uuid shareLinkId, byte[] linkSecret)
        {
            this._shareLinkId = shareLinkId;
            this._linkSecret = linkSecret;
        }

        public override string ToString()
        {
            string ret = string.Format("ShareLinkCreationResult {{ShareLinkId{0}, LinkSecret{1}}}", _shareLinkId, _linkSecret);
            // Keeps this record reachable until the formatted string has been built.
            GC.KeepAlive(this);
            return ret;
        }
    }

    public abstract class ShareLinkCreationTransaction
    {
        public abstract System.Threading.Tasks.Task<Result<ShareLinkCreationResult >> Result();

        public abstract void Cancel();

        public abstract void AttachProgressListener(ProgressListener listener);

        internal static unsafe ShareLinkCreationTransaction FromCppOpt(StdLib.NativeShareLinkCreationTransactionRef* cpp)
        {
            // Reads the first 64-bit word of the native reference. Zero means an empty reference
            // and yields null; any other value is converted by NativeMethods. The cpp pointer
            // itself is dereferenced without a check, so it must point to readable memory.
            return (*((long*)cpp) != 0) ? NativeMethods.ShareLinkCreationTransactionFromCpp(cpp) : (null);
        }
        internal static unsafe ShareLinkCreationTransaction FromCpp(StdLib.NativeShareLinkCreationTransactionRef* cpp)
        {
            // Delegates to FromCppOpt, so it also returns null for an empty reference rather than
            // failing.
            return FromCppOpt(cpp);
        }
    }

    // record ShareLinkInfo
    [Serializable]
    public class ShareLinkInfo
    {
        private byte[] _linkSecret;
        private long _expirationDate;
        private byte[] _secureCode;

        public byte[] LinkSecret { get { return _linkSecret; } }
        public long ExpirationDate { get { return _expirationDate; } }
        public byte[] SecureCode { get { return _secureCode; } }

        public ShareLinkInfo(byte[] linkSecret, long expirationDate, byte[] secureCode)
        {
            this._linkSecret = linkSecret;
            this._expirationDate = expirationDate;
            this._secureCode = secureCode;
        }

        public override string ToString()
        {
            // Both byte arrays are formatted as their type name only, so their contents never
            // appear in the returned text.
            string ret = string.Format("ShareLinkInfo {{LinkSecret{0}, ExpirationDate{1}, SecureCode{2}}}", _linkSecret, _expirationDate, _secureCode);
            GC.KeepAlive(this);
            return ret;
        }
    }

    public abstract class ShareLinkInfoTransaction
    {
        public abstract System.Threading.Tasks.Task<Result<ShareLinkInfo >> Result();

        public abstract void Cancel();

        public abstract void AttachProgressListener(ProgressListener listener);

        internal static unsafe ShareLinkInfoTransaction FromCppOpt(StdLib.InfoTransactionPointer* cpp)
        {
            return (*((long*)cpp) != 0) ? NativeMethods.ShareLinkInfoTransactionFromCpp(cpp) : (null);
        }
        internal static unsafe ShareLinkInfoTransaction FromCpp(StdLib.InfoTransactionPointer* cpp)
        {
            return FromCppOpt(cpp);
        }
    }

    // record ShareLinkSpec
    [Serializable]
    public class ShareLinkSpec
    {
        private long _expirationDate;
        private byte[] _secureCode;

        public long ExpirationDate { get { return _expirationDate; } }
        public byte[] SecureCode { get { return _secureCode; } }

        public ShareLinkSpec(long expirationDate, byte[] secureCode)
        {
            this._expirationDate = expirationDate;
            this._secureCode = secureCode;
        }

        public override string ToString()
        {
            // Doubled braces print as literal braces, and no separator follows the field names.
            // For example, ExpirationDate 100 with any secure code gives "ShareLinkSpec
            // {ExpirationDate100, SecureCodeSystem.Byte[]}".
            string ret = string.Format("ShareLinkSpec {{ExpirationDate{0}, SecureCode{1}}}", _expirationDate, _secureCode);
            GC.KeepAlive(this);
            return ret;
        }
    }

    public abstract partial class ShareLink
    {
        internal static unsafe ShareLink FromCppOpt(StdLib.NativeShareLinkRef* cpp)
        {
            // An all-zero first word marks an empty native reference and maps to null instead of a
            // ShareLink.
            return (*((long*)cpp) != 0) ? NativeMethods.ShareLinkFromCpp(cpp) : (null);
        }
        internal static unsafe ShareLink FromCpp(StdLib.NativeShareLinkRef* cpp)
        {
            return FromCppOpt(cpp);
        }
    }
}
