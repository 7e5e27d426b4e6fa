namespace ralveria
{
	/// <summary>
	/// Logger sink interface
	/// Your app implements a sink to receive logs from the composite node library
	/// This allows the library to log to your platform's preferred logging service
	/// without direct dependency on platform APIs like os_log, UE_LOG, etc.
	/// </summary>
	public abstract class LoggerSink
	{
		public abstract void Log(LoggerLevel level, long threadId, long timestamp, string message);
	}
}
