/*
 * Reads, writes and deletes generic credentials in the Windows Credential Manager through
 * P/Invoke. The secret is stored as the raw UTF-16 bytes of the password string and read back by
 * decoding half the blob size as characters. Writes pin the managed strings with fixed so the
 * native struct can point straight at them for the length of the CredWrite call. Deleting a
 * credential that does not exist is not treated as an error.
 */
using System;
using System.Runtime.InteropServices;
using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.Security.Credentials;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.Shared;

internal class WindowsCredentialsManager : IWindowsCredentialsManager
{
    /// <summary>
    /// DeleteCredential compares this against the last Win32 error. A match means no credential was
    /// found, and that case is ignored.
    /// </summary>
    private const int ELEMENT_NOT_FOUND_HRESULT = 0x490;

    public unsafe Credential? ReadCredential(string applicationName)
    {
        // Any failure from CredRead returns null, not only a missing credential.
        if (!PInvoke.CredRead(applicationName, CRED_TYPE.CRED_TYPE_GENERIC, out var outCredential))
        {
            return null;
        }

        try
        {
            return ReadCredential(outCredential);
        }
        finally
        {
            // CredFree releases the native buffer allocated by CredRead. This runs after its
            // strings have been copied into managed objects.
            PInvoke.CredFree(outCredential);
        }
    }

    private static unsafe Credential ReadCredential(CREDENTIALW* credential)
    {
        var applicationName = credential->TargetName.ToString();
        var userName = credential->UserName.ToString();

        string? secret = null;
        if (credential->CredentialBlob != null)
        {
            // The blob size is in bytes, and each UTF-16 character takes two, so 10 bytes yield 5
            // characters.
            secret = Marshal.PtrToStringUni(new nint(credential->CredentialBlob), (int)credential->CredentialBlobSize / 2);
        }

        var comment = credential->Comment.ToString();

        // The native type value is cast straight to CredentialType, so their numeric values must
        // line up.
        return new Credential((CredentialType)credential->Type, applicationName, userName, secret, comment);
    }

    public void WriteCredential(string applicationName, string userName, string password, CredentialPersistence persistence = CredentialPersistence.LocalMachine)
    {
        WriteCredential(applicationName, userName, password, null, persistence);
    }

    public unsafe void WriteCredential(string applicationName, string userName, string password, string? comment, CredentialPersistence persistence = CredentialPersistence.LocalMachine)
    {
        ArgumentNullException.ThrowIfNull(applicationName);
        ArgumentNullException.ThrowIfNull(userName);
        ArgumentNullException.ThrowIfNull(password);

        // The size is in bytes of UTF-16 data. For example, a 100-character password gives 200
        // bytes.
        var passwordSize = (password.Length * sizeof(char));

        // The limit is 5 × 512 = 2560 bytes, which is at most 1280 characters.
        if (passwordSize > 5 * 512)
        {
            throw new ArgumentOutOfRangeException(nameof(password), @"The secret has exceeded 2560 bytes.");
        }

        // A null comment is allowed. Fixing a null string yields a null pointer, so no comment is
        // stored.
        if (comment is not null && comment.Length > 255)
        {
            throw new ArgumentOutOfRangeException(nameof(comment), "The comment has exceeded 256 characters.");
        }

        fixed (char* applicationNameChars = applicationName)
        fixed (char* userNameChars = userName)
        fixed (char* commentChars = comment)
        fixed (char* passwordChars = password)
        {
            var credential = new CREDENTIALW
            {
                AttributeCount = 0,
                Attributes = null,
                Comment = commentChars,
                TargetAlias = null,
                Type = CRED_TYPE.CRED_TYPE_GENERIC,
                Persist = (CRED_PERSIST)persistence,
                CredentialBlobSize = (uint)passwordSize,
                TargetName = applicationNameChars,
                CredentialBlob = (byte*)passwordChars,
                UserName = userNameChars,
            };

            var result = PInvoke.CredWrite(credential, 0);
            if (!result)
            {
                var lastError = Marshal.GetLastWin32Error();
                throw new System.ComponentModel.Win32Exception(lastError, "CredWrite failed with the error code " + lastError + ".");
            }
        }
    }

    public void DeleteCredential(string applicationName)
    {
        ArgumentNullException.ThrowIfNull(applicationName);

        if (!PInvoke.CredDelete(applicationName, CRED_TYPE.CRED_TYPE_GENERIC))
        {
            int lastError = Marshal.GetLastWin32Error();
            if (lastError != ELEMENT_NOT_FOUND_HRESULT)
            {
                throw new System.ComponentModel.Win32Exception(lastError);
            }
        }
    }

#pragma warning disable IDE1006
    internal struct CREDENTIAL
    {
        public int Flags;
        public int Type;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string TargetName;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Comment;
        public long LastWritten;
        public int CredentialBlobSize;
        public IntPtr CredentialBlob;
        public int Persist;
        public int AttributeCount;
        public IntPtr Attributes;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string TargetAlias;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string UserName;
    }
#pragma warning restore IDE1006
}
