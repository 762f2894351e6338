/*
 * Holds the bytes that one BeginSend call writes to a connection.
 */
namespace RecordServer.SocketServer.Basic
{
	public class Packet
	{
		public Packet(byte[] payload)
		{
			Payload = payload;
		}

		public byte[] Payload { get; private set; }
	}
}
