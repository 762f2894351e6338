/*
 * Log severity levels: info, debug, warning and error.
 */
namespace RecordServer.Log
{
	public enum LogType
	{
		INFO,
		DEBUG,
		WARN,
		ERROR
	}
}
