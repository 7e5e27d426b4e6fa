/*
 * Describes one planned file-system operation on a structure item: its kind, destination, size and
 * whether a conflict for it has been settled. SkipItem and Resolve mark the item resolved, while
 * the unique-name methods only change the destination and leave Resolved as it is.
 */
using EvriLix.Data.Enums;
using EvriLix.FileSystem.Shared.Structure;

namespace EvriLix.FileSystem.Shared.Operations {
	public class FileSystemOperationItem {
		public FileStructureItem Item { get; set; }
		public FileSystemOperationType Operation { get; set; }
		public string DestinationPath { get; set; }
		public ulong Size { get; set; }
		public bool Resolved { get; private set; } = false;

		public FileSystemOperationItem() {}
		internal FileSystemOperationItem(FileStructureItem item, string destinationPath, FileSystemOperationType operationType, ulong size) {
			this.Item = item;
			this.DestinationPath = destinationPath;
			this.Operation = operationType;
			this.Size = size;
			this.Resolved = false;
		}
		
		public void SkipItem() {
			this.Operation = FileSystemOperationType.Skip;
			this.Resolved = true;
		}

		public void ResolveUniqueName() {
			// Containers and files use separate helpers to pick a free name based on the current
			// destination.
			this.DestinationPath = Item.IsContainer ? 
				FileSystemManagerHelper.ResolveFolderUniquePath(this.DestinationPath, null, false) : 
				FileSystemManagerHelper.ResolveUniquePath(this.DestinationPath, null, false);
		}
		public void ResolveUniqueName(string newPath) {
			this.DestinationPath = newPath;
		}
		
		public override string ToString()
		{
			// Copy, move and share show both source and destination; other operations show the
			// destination, or the item's own path when no destination is set.
			switch (this.Operation)
			{
				case FileSystemOperationType.Copy:
				case FileSystemOperationType.Move:
				case FileSystemOperationType.Share:
				{
					return $"{this.Operation} {this.Item.GetType().Name} {this.Item.Path} ({this.Size}) -> {this.DestinationPath}";
				}
				default:
				{
					return $"{this.Operation} {this.Item.GetType().Name} {this.DestinationPath ?? this.Item.Path} ({this.Size})";
				}
			} 
		}

		public void Resolve() {
			this.Resolved = true;
		}
		
		public bool SourceEqualsDestinationPath() {
			// A child item is compared by its parent's path, so the result is true when the
			// destination is the folder the item already sits in. An item without a parent is
			// compared by its own path.
			if ((!this.Item.HasParent && this.Item.Path.Equals(this.DestinationPath)) || 
			    (this.Item.HasParent && this.Item.Parent.Path.Equals(this.DestinationPath))) {
				return true;
			}

			return false;
		}
	}
}
