/*
 * Seven log levels ordered from Trace (0) to Off (6).
 */
namespace ralveria
{
	public enum LoggerLevel
	{
		Trace,
		Debug,
		Info,
		Warning,
		Error,
		Fatal,
		Off
	}
}
