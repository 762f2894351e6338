/*
 * Abstraction of one socket connection with asynchronous receive, send and disconnect; UserData
 * holds caller-defined per-connection state, and Active and LatestActiveTime report liveness.
 */
using System;
using System.Net;

namespace RecordServer.SocketServer.Basic
{
	public interface IConnection
	{
		void BeginReceive();

		void BeginSend(Packet packet);

		void BeginDisconnect(Exception ex = null);

		event DisconnectedHandler Disconnected;

		bool Active { get; }

		object UserData { get; set; }

		long ConnectionID { get; }

		DateTime LatestActiveTime { get; }

		IPEndPoint LocalEndPoint { get; }

		IPEndPoint RemoteEndPoint { get; }
	}
}
