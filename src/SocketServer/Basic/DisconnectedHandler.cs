/*
 * Callback for a closed connection, given the connection and an exception that may be null.
 */
using System;

namespace RecordServer.SocketServer.Basic
{
	public delegate void DisconnectedHandler(IConnection connection, Exception ex);
}
