/*
 * Base for a socket server. Connections are registered in a concurrent map and removed when they
 * raise Disconnected. Their received data and send results are forwarded to abstract hooks that a
 * subclass implements.
 */
using RecordServer.SocketServer.Basic;
using System;
using System.Collections.Concurrent;

namespace RecordServer.SocketServer.Base
{
	/// <summary>
	/// Keeps the registered connections by ConnectionID until they disconnect, and gives each
	/// connection's events to the On... hooks.
	/// </summary>
	public abstract class BaseHost
	{
		private readonly ConcurrentDictionary<long, IConnection> _connections = new ConcurrentDictionary<long, IConnection>();

		protected BaseHost(int socketBufferSize, int messageBufferSize)
		{
			SocketBufferSize = socketBufferSize;
			MessageBufferSize = messageBufferSize;
		}

		public int SocketBufferSize { get; private set; }

		public int MessageBufferSize { get; private set; }

		public virtual void Start()
		{
		}

		public virtual void Stop()
		{
			// Values is a copy, so connections that remove themselves during the loop don't
			// disturb it.
			foreach (IConnection connection in _connections.Values)
			{
				connection.BeginDisconnect();
			}
		}

		public void RegisterConnection(IConnection connection)
		{
			// The entry is stored and Disconnected subscribed before OnConnected runs, so a
			// disconnect raised inside that hook still removes the entry. A repeated ID replaces
			// the older connection.
			_connections[connection.ConnectionID] = connection;
			connection.Disconnected += OnDisconnected;
			OnConnected(connection);
		}

		public int CountConnection()
		{
			return _connections.Count;
		}

		internal void HandleMessage(IConnection connection, MessageReceivedEventArgs e)
		{
			OnMessageReceived(connection, e);
		}

		internal void HandleSent(IConnection connection, Packet packet, bool isSuccess)
		{
			OnSendCallback(connection, packet, isSuccess);
		}

		protected abstract void OnConnected(IConnection connection);

		protected abstract void OnSendCallback(IConnection connection, Packet packet, bool isSuccess);

		protected abstract void OnMessageReceived(IConnection connection, MessageReceivedEventArgs e);

		protected abstract void OnConnectionError(IConnection connection, Exception ex);

		/// <summary>
		/// An override must call this base method, or the connection stays in the map and is still
		/// counted.
		/// </summary>
		protected virtual void OnDisconnected(IConnection connection, Exception ex)
		{
			IConnection removed;
			_connections.TryRemove(connection.ConnectionID, out removed);
		}
	}
}
