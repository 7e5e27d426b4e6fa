/*
 * Reads, writes and deletes generic credentials in the Windows Credential Manager through
 * generated Win32 bindings. The secret is stored as the raw UTF-16 bytes of the password string,
 * so reading divides CredentialBlobSize by two to get back a character count. Native memory from
 * CredRead is freed with CredFree after the managed Credential is built. Strings passed to
 * CredWrite are pinned only for the duration of the call.
 */
using System.ComponentModel;
using System.Globalization;
using System.Runtime.InteropServices;
using EvriLix.Shared.Contracts.WindowsCredentials;
using EvriLix.Shared.Data;
using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.Security.Credentials;

namespace EvriLix.Shared.Services.WindowsCredentials;

/// <summary>
/// Manages credentials using the Windows Credential Manager API
/// </summary>
internal class WindowsCredentialsManager : IWindowsCredentialsManager
{
    /// <summary>
    /// ERROR_NOT_FOUND as an int, compared with GetLastWin32Error in DeleteCredential.
    /// </summary>
    private const int ELEMENT_NOT_FOUND_HRESULT = (int)WIN32_ERROR.ERROR_NOT_FOUND;

    /// <summary>
    /// Returns null whenever CredRead fails, including when no entry exists, instead of throwing.
    /// </summary>
    public unsafe Credential? ReadCredential(string applicationName)
    {
        CREDENTIALW* nativeCredential;
        BOOL success = PInvoke.CredRead(applicationName, CRED_TYPE.CRED_TYPE_GENERIC, out nativeCredential);
        if (!success)
        {
            return null;
        }

        try
        {
            // Managed strings are copied out before the finally frees the native block, so the
            // result holds no pointers into freed memory.
            return ReadCredential(nativeCredential);
        }
        finally
        {
            PInvoke.CredFree(nativeCredential);
        }
    }

    private static unsafe Credential ReadCredential(CREDENTIALW* credential)
    {
        string applicationName = credential->TargetName.ToString();
        string userName = credential->UserName.ToString();
        string? password = null;

        // Two bytes per character, so a 10-byte blob gives 5 characters; with no blob the password
        // stays null.
        if (credential->CredentialBlob is not null)
        {
            password = Marshal.PtrToStringUni(
                (IntPtr)credential->CredentialBlob,
                (int)credential->CredentialBlobSize / 2);
        }

        string comment = credential->Comment.ToString();
        return new Credential(
            credential->Type,
            applicationName,
            userName,
            password!,
            comment);
    }

    public void WriteCredential(
        string applicationName,
        string userName,
        string password,
        CredentialPersistence persistence = CredentialPersistence.LocalMachine)
        => WriteCredential(applicationName, userName, password, null, persistence);

    public unsafe void WriteCredential(
        string applicationName,
        string userName,
        string password,
        string? comment,
        CredentialPersistence persistence = CredentialPersistence.LocalMachine)
    {
        ArgumentNullException.ThrowIfNull(applicationName);
        ArgumentNullException.ThrowIfNull(userName);
        ArgumentNullException.ThrowIfNull(password);

        // A 100-character password is 200 bytes, checked against the blob size limit before
        // anything is pinned.
        int passwordByteCount = password.Length * 2;
        if (passwordByteCount > PInvoke.CRED_MAX_CREDENTIAL_BLOB_SIZE)
        {
            throw new ArgumentOutOfRangeException(
                nameof(password),
                $"The secret has exceeded {PInvoke.CRED_MAX_CREDENTIAL_BLOB_SIZE} bytes.");
        }

        // Comments over 255 characters are rejected; a null comment passes and is stored as a null
        // pointer.
        if (comment is { Length: > 255 })
        {
            throw new ArgumentOutOfRangeException(
                nameof(comment),
                "The comment has exceeded 256 characters.");
        }

        // Pin all strings and the password buffer
        fixed (char* targetNamePtr = applicationName)
        fixed (char* namePtr = userName)
        fixed (char* commentPtr = comment)
        fixed (char* passwordPtr = password)
        {
            // Every pointer here refers to a pinned managed string, so the struct is valid only
            // inside the fixed block; the blob points at the password's characters directly.
            CREDENTIALW credential = new()
            {
                AttributeCount = 0,
                Attributes = null,
                Comment = commentPtr,
                TargetAlias = null,
                Type = CRED_TYPE.CRED_TYPE_GENERIC,
                Persist = persistence,
                CredentialBlobSize = (uint)passwordByteCount,
                TargetName = targetNamePtr,
                CredentialBlob = (byte*)passwordPtr,
                UserName = namePtr
            };

            if (!PInvoke.CredWrite(credential, 0))
            {
                int errorCode = Marshal.GetLastWin32Error();
                throw new Win32Exception(errorCode, $"CredWrite failed with the error code {errorCode.ToString(CultureInfo.InvariantCulture)}.");
            }
        }
    }

    /// <summary>
    /// Deleting an entry that does not exist counts as success; any other failure throws
    /// Win32Exception.
    /// </summary>
    public void DeleteCredential(string applicationName)
    {
        ArgumentNullException.ThrowIfNull(applicationName);

        if (!PInvoke.CredDelete(applicationName, CRED_TYPE.CRED_TYPE_GENERIC))
        {
            int errorCode = Marshal.GetLastWin32Error();
            if (errorCode != ELEMENT_NOT_FOUND_HRESULT)
            {
                throw new Win32Exception(errorCode);
            }
        }
    }

    internal struct CREDENTIAL
    {
        public int Flags;
        public int Type;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string? TargetName;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string? Comment;
        public long LastWritten;
        public int CredentialBlobSize;
        public nint CredentialBlob;
        public int Persist;
        public int AttributeCount;
        public nint Attributes;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string? TargetAlias;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string? UserName;
    }
}
