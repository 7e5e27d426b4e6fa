using System;
using System.Collections.Generic;

namespace ralveria_bridge
{
	/// <summary>
	/// The cloud id of a locker's node.
	/// </summary>
	public class MelranexId
	{
		public string NodeId { get; }

		public MelranexId(string nodeId)
		{
			NodeId = nodeId;
		}
	}

	/// <summary>
	/// An entry of a locker's local listing: its path, cloud id, kind, size and state.
	/// </summary>
	public class LockerFileInfo
	{
		public string Path { get; }
		public MelranexId MelranexId { get; }
		public FileType Type { get; }
		public DateTime ModTime { get; }
		public long Size { get; }
		public bool Hidden { get; }
		public bool Offloaded { get; }
		public ErrorInfo Error { get; }

		public LockerFileInfo(string path, MelranexId melranexId, FileType type, DateTime modTime, long size, bool hidden,
			bool offloaded, ErrorInfo error)
		{
			Path = path;
			MelranexId = melranexId;
			Type = type;
			ModTime = modTime;
			Size = size;
			Hidden = hidden;
			Offloaded = offloaded;
			Error = error;
		}
	}

	/// <summary>
	/// A locker's local listing, or the error that stopped it.
	/// </summary>
	public class LockerFileInfoList
	{
		public List<LockerFileInfo> Files { get; }
		public ErrorInfo Error { get; }

		public LockerFileInfoList(List<LockerFileInfo> files, ErrorInfo error)
		{
			Files = files;
			Error = error;
		}
	}
}
