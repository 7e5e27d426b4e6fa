namespace EvriLix.Data.Models
{
    /// <summary>
    /// An item of a file operation as the app hands it to the tray: its path, and whether it is a
    /// folder.
    /// </summary>
    public class FileOperationItemModel
    {
        public string Path { get; set; }
        public bool IsFolder { get; set; }

        public FileOperationItemModel() { }

        public FileOperationItemModel(string path, bool isFolder)
        {
            Path = path;
            IsFolder = isFolder;
        }
    }
}
