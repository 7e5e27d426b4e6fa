/*
 * Immutable struct pairing a folder path with a relative path; a default instance holds two nulls.
 */
namespace EvriLix.Data.Client.Models
{
    public struct ExplorerItemPaths
    {
        public string FolderPath { get; }

        public string RelativePath { get; }

        public ExplorerItemPaths(string folderPath, string relativePath)
        {
            this.FolderPath = folderPath;
            this.RelativePath = relativePath;
        }
    }
}
