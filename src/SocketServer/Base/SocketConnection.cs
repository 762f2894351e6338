/*
 * Wraps one accepted TCP socket with asynchronous receive and send. Each receive is appended to a
 * message buffer, and the whole unconsumed span goes to the host, whose handler reports through
 * SetReadlength how many bytes it used. The next receive is posted only after that. Sends report
 * their outcome to the host, and disconnecting runs once.
 */
using RecordServer.SocketServer.Basic;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace RecordServer.SocketServer.Base
{
	/// <summary>
	/// One accepted socket. Receives into a buffer of the host's SocketBufferSize and hands every
	/// receive to the host with the bytes still unconsumed, up to its MessageBufferSize. A zero-byte
	/// receive or a socket error disconnects; so does a message buffer that would overflow.
	/// </summary>
	public class SocketConnection : IConnection
	{
		private static long _lastConnectionID = 0;
		private readonly Socket _socket;
		private readonly BaseHost _host;
		private readonly byte[] _receiveBuffer;
		private readonly byte[] _messageBuffer;
		private int _messageLength = 0;
		/// <summary>
		/// 0 while open and 1 once disconnecting. It is an int so Interlocked.Exchange can flip it.
		/// </summary>
		private int _disconnected = 0;

		public SocketConnection(Socket socket, BaseHost host)
		{
			_socket = socket;
			_host = host;
			_receiveBuffer = new byte[host.SocketBufferSize];
			_messageBuffer = new byte[host.MessageBufferSize];
			// The static counter is shared by every connection, so IDs are unique within the
			// process and start at 1.
			ConnectionID = Interlocked.Increment(ref _lastConnectionID);
			LatestActiveTime = DateTime.Now;
			LocalEndPoint = (IPEndPoint)socket.LocalEndPoint;
			RemoteEndPoint = (IPEndPoint)socket.RemoteEndPoint;
		}

		public event DisconnectedHandler Disconnected;

		public bool Active
		{
			get { return _disconnected == 0; }
		}

		public object UserData { get; set; }

		public long ConnectionID { get; private set; }

		public DateTime LatestActiveTime { get; private set; }

		public IPEndPoint LocalEndPoint { get; private set; }

		public IPEndPoint RemoteEndPoint { get; private set; }

		public void BeginReceive()
		{
			try
			{
				_socket.BeginReceive(_receiveBuffer, 0, _receiveBuffer.Length, SocketFlags.None, OnReceived, null);
			}
			catch (Exception ex)
			{
				BeginDisconnect(ex);
			}
		}

		private void OnReceived(IAsyncResult ar)
		{
			int count;
			try
			{
				count = _socket.EndReceive(ar);
			}
			catch (Exception ex)
			{
				BeginDisconnect(ex);
				return;
			}
			if (count == 0)
			{
				BeginDisconnect();
				return;
			}
			// For example, with MessageBufferSize 1024 and 1000 bytes held, a 100-byte receive
			// disconnects instead of copying.
			if (_messageLength + count > _messageBuffer.Length)
			{
				BeginDisconnect(new ApplicationException("message buffer is full"));
				return;
			}
			LatestActiveTime = DateTime.Now;
			Buffer.BlockCopy(_receiveBuffer, 0, _messageBuffer, _messageLength, count);
			_messageLength += count;
			_host.HandleMessage(this, new MessageReceivedEventArgs(new ArraySegment<byte>(_messageBuffer, 0, _messageLength), OnProcessed));
			// The handler may have disconnected the connection, in which case no new receive is
			// posted.
			if (Active)
			{
				BeginReceive();
			}
		}

		private void OnProcessed(ArraySegment<byte> buffer, int readlength)
		{
			// For example, with 10 bytes held and readlength 4, six bytes remain and bytes 4..9
			// move to 0..5. readlength must lie between 0 and the held count.
			_messageLength -= readlength;
			Buffer.BlockCopy(_messageBuffer, readlength, _messageBuffer, 0, _messageLength);
		}

		public void BeginSend(Packet packet)
		{
			try
			{
				_socket.BeginSend(packet.Payload, 0, packet.Payload.Length, SocketFlags.None, OnSent, packet);
			}
			catch (Exception ex)
			{
				_host.HandleSent(this, packet, false);
				BeginDisconnect(ex);
			}
		}

		private void OnSent(IAsyncResult ar)
		{
			bool isSuccess = true;
			try
			{
				_socket.EndSend(ar);
			}
			catch (Exception)
			{
				isSuccess = false;
			}
			_host.HandleSent(this, (Packet)ar.AsyncState, isSuccess);
		}

		/// <summary>
		/// Closes the socket once; only the first call raises Disconnected.
		/// </summary>
		public void BeginDisconnect(Exception ex = null)
		{
			// Only the caller that flips the flag from 0 proceeds, even across threads.
			if (Interlocked.Exchange(ref _disconnected, 1) == 1) return;
			// Shutdown can throw on a socket that is not connected. The error is ignored so that
			// Close still runs.
			try
			{
				_socket.Shutdown(SocketShutdown.Both);
			}
			catch (Exception)
			{
			}
			_socket.Close();
			if (Disconnected != null)
			{
				Disconnected(this, ex);
			}
		}
	}
}
