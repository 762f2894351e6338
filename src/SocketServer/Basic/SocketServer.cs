/*
 * Accepts socket connections through a listener and admits each one only while the registered
 * count is below the connection limit; any others are disconnected straight away. Admitted
 * connections start receiving as soon as they connect. Each received buffer is rejected with a
 * disconnect if it is larger than the message-size limit. Otherwise it is decoded as UTF-8 into an
 * FRSMessage, tagged with its connection and the manager's host, and passed to the connection
 * manager. Start brings up the base before the listener, and Stop shuts them down in the reverse
 * order.
 */
namespace RecordServer.SocketServer.Basic {
    using RecordServer.SocketServer.Base;
    using System;
    using System.Linq;
    using System.Text;
    using System.Net.Sockets;
    using System.Net;
    using RecordServer.SocketServer;
    public class SocketServer<TMessage> : BaseHost where TMessage : class, IMessage {
        readonly int _maxMsgSize = 0;
        readonly int _maxConnections = 0;
        readonly SocketListener _listener = null;
        ConnectionManager _connMgr = null;
        public SocketServer(ConnectionManager connMgr, string host, int port, int socketBufferSize, int msgBufferSize, int maxMsgSize, int maxConnections) : base(socketBufferSize, msgBufferSize) {
            // Both limits must be at least 1, so zero or negative values throw before any listener
            // is created.
            if (maxMsgSize < 1) throw new ArgumentOutOfRangeException("maxMessageSize");
            if (maxConnections < 1) throw new ArgumentOutOfRangeException("maxConnections");
            _maxMsgSize = maxMsgSize;
            _maxConnections = maxConnections;
            _connMgr = connMgr;
            _listener = new SocketListener(new IPEndPoint(IPAddress.Parse(host), port), this);
            _listener.Accepted += OnAccepted;
        }

        void OnAccepted(ISocketListener listener, IConnection connection) {
            // With a limit of 2 and two connections already registered, a third accepted
            // connection is disconnected instead of registered.
            if (CountConnection() < _maxConnections) {
                this.RegisterConnection(connection);
            }
            else
                connection.BeginDisconnect(null);
        }

        public override void Start() {
            base.Start();

            _listener.Start();
        }

        public override void Stop() {
            _listener.Stop();

            base.Stop();
        }

        protected override void OnConnected(IConnection connection) {
            connection.BeginReceive();
        }

        protected override void OnSendCallback(IConnection connection, Packet packet, bool isSuccess) {

        }

        protected override void OnMessageReceived(IConnection connection, MessageReceivedEventArgs e) {
            e.SetReadlength(e.Buffer.Count);
            try {
                // A message exactly at the limit is accepted; only a larger count is rejected.
                if (_maxMsgSize < e.Buffer.Count) {
                    OnConnectionError(connection, new ApplicationException("message is too long"));
                    connection.BeginDisconnect(null);
                }
                else {
                    byte[] buf = new byte[e.Buffer.Count];
                    Array.Copy(e.Buffer.Array, e.Buffer.Offset, buf, 0, e.Buffer.Count);

                    string str = Encoding.UTF8.GetString(buf);
                    var msg = new FRSMessage(str);
                    msg.Connection = connection;
                    msg.Server = _connMgr.Host;
                    _connMgr.AddConnection(msg);
                }
            }
            catch (Exception ex) {
                // Any failure in decoding or hand-off ends that connection and passes it the
                // exception.
                OnConnectionError(connection, ex);
                connection.BeginDisconnect(ex);
            }
        }

        protected override void OnDisconnected(IConnection connection, Exception ex) {
            base.OnDisconnected(connection, ex);
        }

        protected override void OnConnectionError(IConnection connection, Exception ex) {

        }
    }

}
