/*
 * Listens on an endpoint once started, raising Accepted with itself and the new connection.
 */
using System;
using System.Net;

namespace RecordServer.SocketServer.Basic
{
	public interface ISocketListener
	{
		EndPoint EndPoint { get; }

		void Start();

		void Stop();

		event Action<ISocketListener, IConnection> Accepted;
	}
}
