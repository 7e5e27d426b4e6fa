/*
 * Immutable struct holding an explorer item's name in three forms plus an IsTruncated flag. A
 * default instance has null strings and false.
 */
namespace EvriLix.Data.Client.Models
{
    public struct ExplorerItemName
    {
        public string Name { get; }

        public string NameWithExtension { get; }

        public string NameWithoutExtension { get; }

        public bool IsTruncated { get; }

        public ExplorerItemName(string name, string nameWithExtension, string nameWithoutExtension, bool isTruncated)
        {
            this.Name = name;
            this.NameWithExtension = nameWithExtension;
            this.NameWithoutExtension = nameWithoutExtension;
            this.IsTruncated = isTruncated;
        }
    }
}
