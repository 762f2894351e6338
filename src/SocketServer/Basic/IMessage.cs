/*
 * Marker for parsed request types such as FRSMessage; it has no members.
 */
namespace RecordServer.SocketServer.Basic
{
	public interface IMessage
	{
	}
}
