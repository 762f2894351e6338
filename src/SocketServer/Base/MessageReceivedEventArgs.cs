using RecordServer.SocketServer.Basic;
using System;

namespace RecordServer.SocketServer.Base
{
	/// <summary>
	/// The bytes a connection holds, from offset 0. The handler tells through SetReadlength how many
	/// it consumed; the rest stay for the next receive.
	/// </summary>
	public class MessageReceivedEventArgs
	{
		private readonly MessageProcessHandler _processCallback;

		public MessageReceivedEventArgs(ArraySegment<byte> buffer, MessageProcessHandler processCallback)
		{
			Buffer = buffer;
			_processCallback = processCallback;
		}

		public ArraySegment<byte> Buffer { get; private set; }

		public void SetReadlength(int readlength)
		{
			_processCallback(Buffer, readlength);
		}
	}
}
