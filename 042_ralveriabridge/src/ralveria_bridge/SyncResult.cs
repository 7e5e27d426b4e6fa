using System.Collections.Generic;

namespace ralveria_bridge
{
	/// <summary>
	/// One sync run of a locker: the files it touched, whether another run must follow, the tree's version.
	/// </summary>
	public class SyncResult
	{
		public List<FileInfo> Files { get; }
		public bool SyncCompleted { get; }
		public bool SyncRepeatRequired { get; }
		public int PendingCount { get; }
		public string TreeEtag { get; }
		public bool IconsUpdated { get; }
		public ErrorInfo Error { get; }

		public SyncResult(List<FileInfo> files, bool completed, bool syncRepeatRequired, int pendingCount, string treeEtag,
			bool iconsUpdated, ErrorInfo error)
		{
			Files = files;
			SyncCompleted = completed;
			SyncRepeatRequired = syncRepeatRequired;
			PendingCount = pendingCount;
			TreeEtag = treeEtag;
			IconsUpdated = iconsUpdated;
			Error = error;
		}
	}
}
