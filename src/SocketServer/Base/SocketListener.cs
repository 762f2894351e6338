using RecordServer.SocketServer.Basic;
using System;
using System.Net;
using System.Net.Sockets;

namespace RecordServer.SocketServer.Base
{
	/// <summary>
	/// Listens on the end point and accepts until stopped, raising Accepted with each socket
	/// wrapped in a SocketConnection of the host.
	/// </summary>
	public class SocketListener : ISocketListener
	{
		private const int BACKLOG = 500;
		private readonly BaseHost _host;
		private Socket _socket = null;

		public SocketListener(IPEndPoint endPoint, BaseHost host)
		{
			EndPoint = endPoint;
			_host = host;
		}

		public EndPoint EndPoint { get; private set; }

		public event Action<ISocketListener, IConnection> Accepted;

		public void Start()
		{
			_socket = new Socket(EndPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
			_socket.Bind(EndPoint);
			_socket.Listen(BACKLOG);
			_socket.BeginAccept(OnAccept, _socket);
		}

		public void Stop()
		{
			if (_socket != null)
			{
				_socket.Close();
				_socket = null;
			}
		}

		private void OnAccept(IAsyncResult ar)
		{
			Socket listener = (Socket)ar.AsyncState;
			Socket client = null;
			try
			{
				client = listener.EndAccept(ar);
			}
			catch (SocketException)
			{
				// The client went away before it was accepted, or the listener was stopped.
			}
			catch (ObjectDisposedException)
			{
				return;
			}
			try
			{
				listener.BeginAccept(OnAccept, listener);
			}
			catch (ObjectDisposedException)
			{
			}
			if (client != null && Accepted != null)
			{
				Accepted(this, new SocketConnection(client, _host));
			}
		}
	}
}
