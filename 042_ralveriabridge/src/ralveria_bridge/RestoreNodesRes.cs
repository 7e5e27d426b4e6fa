using System.Collections.Generic;

namespace ralveria_bridge
{
	/// <summary>
	/// The nodes that a restore brought back and those it could not.
	/// </summary>
	public class RestoreNodesRes
	{
		public List<string> RestoredNodes { get; }
		public List<FailedRestoreNode> FailedNodes { get; }
		public ErrorInfo Error { get; }

		public RestoreNodesRes(List<string> restoredNodes, List<FailedRestoreNode> failedNodes, ErrorInfo error)
		{
			RestoredNodes = restoredNodes;
			FailedNodes = failedNodes;
			Error = error;
		}
	}
}
