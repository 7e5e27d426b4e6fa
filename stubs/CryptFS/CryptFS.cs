// Stand-in for the managed side of the CryptFS driver: the encrypting file system that mounts a locker's encrypted
// folder as a drive through Dokan. Its types stand in the global namespace, where the arbiter and both mounters name them. The driver is a device that is not here: Mount refuses (the
// mounter reports the locker as not loaded), and the arbiter's callbacks are only the hooks that the mounter overrides.
// Only the members the callers use.
using System;

/// <summary>The open file that a driver callback is about.</summary>
public class CryptFSDokanFileInfoProxy
{
    public uint FileHandle { get; set; }

    public bool IsDirectory { get; set; }

    /// <summary>The drive or folder the file system is mounted at.</summary>
    public string MountPoint { get; set; }
}

/// <summary>
/// The driver's callbacks, before (Pre*: false stops the operation) and after (Post*) each operation.
/// The base lets every operation go on.
/// </summary>
public abstract class CryptFSArbiterManaged
{
    public virtual void PostCreateFile(CryptFSDokanFileInfoProxy Context, uint NtStatus, string FileName, bool PathExists, uint DesiredAccess, uint FileAttributes, uint ShareAccess, uint CreateDisposition, uint CreateOptions) { }

    public virtual bool PreCloseFile(CryptFSDokanFileInfoProxy Context, string FileName) => true;

    public virtual bool PreReadFile(CryptFSDokanFileInfoProxy Context, ref uint NtStatus, string FileName, nuint Buffer, uint NumberOfBytesToRead, ref uint NumberOfBytesRead, long Offset) => true;

    public virtual bool PreWriteFile(CryptFSDokanFileInfoProxy Context, ref uint NtStatus, string FileName, nuint Buffer, uint NumberOfBytesToWrite, ref uint NumberOfBytesWritten, long Offset) => true;

    public virtual void PostMoveFile(CryptFSDokanFileInfoProxy Context, uint NtStatus, string FileName, string NewFileName, bool ReplaceIfExisting) { }

    public virtual void PostDeleteFile(CryptFSDokanFileInfoProxy Context, uint NtStatus, string FileName) { }

    public virtual void PostDeleteDirectory(CryptFSDokanFileInfoProxy Context, uint NtStatus, string FileName) { }

    public virtual bool PreMounted(CryptFSDokanFileInfoProxy Context, ref uint NtStatus) => true;

    public virtual bool PreUnmounted(CryptFSDokanFileInfoProxy Context, ref uint NtStatus) => true;
}

/// <summary>Hands the driver's callbacks to a managed arbiter.</summary>
public class CryptFSArbiterProxy : IDisposable
{
    public CryptFSArbiterManaged Arbiter { get; }

    public CryptFSArbiterProxy(CryptFSArbiterManaged arbiter)
    {
        Arbiter = arbiter;
    }

    public void Dispose() { }
}

/// <summary>Mounts and unmounts encrypted folders.</summary>
public static class CryptFS
{
    /// <summary>Mounts <paramref name="encryptedPath"/> at <paramref name="mountPoint"/>; returns the decrypted folder.</summary>
    public static string Mount(string mountPoint, string encryptedPath, byte[] volumeKey, int cryptConfigVersion, bool readOnly, CryptFSArbiterProxy arbiter)
        => throw new PlatformNotSupportedException("The CryptFS driver is not installed.");

    /// <summary>Mounts with the file names left unencrypted.</summary>
    public static string UnsafeMountNoFilenameEncryption(string mountPoint, string encryptedPath, byte[] volumeKey, int cryptConfigVersion, bool readOnly, CryptFSArbiterProxy arbiter)
        => throw new PlatformNotSupportedException("The CryptFS driver is not installed.");

    /// <summary>Nothing is ever mounted here, so there is nothing to unmount.</summary>
    public static void Unmount(string mountPoint) { }
}
