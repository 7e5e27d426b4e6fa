/*
 * Returns the app's drive, a path's drive, and a drive's file system.
 */
namespace EvriLix.Shared.Contracts;

public interface IDriveRetriever
{
    string GetAppDrive();

    string GetDriveFromPath(string path);

    string GetDriveFileSystem(string drivePath);
}
