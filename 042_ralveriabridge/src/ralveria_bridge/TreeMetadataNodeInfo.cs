using System;
using System.Collections.Generic;

namespace ralveria_bridge
{
	/// <summary>
	/// A node of a locker's cloud tree.
	/// </summary>
	public class TreeMetadataNodeInfo
	{
		public Guid Id { get; }
		public string Path { get; }
		public byte[] Icon { get; }
		public bool IsDeleted { get; }
		public long Size { get; }
		public FileType Type { get; }

		public TreeMetadataNodeInfo(Guid id, string path, byte[] icon, bool isDeleted, long size, FileType type)
		{
			Id = id;
			Path = path;
			Icon = icon;
			IsDeleted = isDeleted;
			Size = size;
			Type = type;
		}
	}

	/// <summary>
	/// Nodes of a locker's cloud tree, or the error that stopped the listing.
	/// </summary>
	public class TreeMetadataNodeInfoList
	{
		public List<TreeMetadataNodeInfo> Files { get; }
		public ErrorInfo Error { get; }

		public TreeMetadataNodeInfoList(List<TreeMetadataNodeInfo> files, ErrorInfo error)
		{
			Files = files;
			Error = error;
		}
	}
}
