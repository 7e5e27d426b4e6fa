using System;

namespace ralveria_bridge
{
	/// <summary>
	/// One progress report of a sync: the file, what the core does with it and how far it got.
	/// </summary>
	public class ProgressReport
	{
		public string Path { get; }
		public string NodeId { get; }
		public long FileSizeBytes { get; }
		public double ProgressPercent { get; }
		public ActionType Action { get; }

		public ProgressReport(string path, string nodeId, long fileSizeBytes, double progressPercent, ActionType action)
		{
			Path = path;
			NodeId = nodeId;
			FileSizeBytes = fileSizeBytes;
			ProgressPercent = progressPercent;
			Action = action;
		}
	}

	/// <summary>
	/// Receives the core's progress reports.
	/// </summary>
	public abstract class IProgressListener
	{
		public abstract void OnReport(ProgressReport progressReport);

		public abstract void OnComplete(ProgressReport progressReport);
	}

	/// <summary>
	/// The proxy that a sync call hands to the core: it holds the listener that the core reports to, until disposed.
	/// </summary>
	public class ProgressListener : IDisposable
	{
		private IProgressListener _listener;

		public ProgressListener(IProgressListener listener)
		{
			_listener = listener;
		}

		public void Dispose()
		{
			_listener = null;
		}
	}
}
