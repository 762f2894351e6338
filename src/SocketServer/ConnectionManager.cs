using RecordServer.DataAPI;
using RecordServer.RTPServer;
using RecordServer.SocketServer.Basic;
using RecordServer.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace RecordServer.SocketServer
{
    /// <summary>
    /// Starts a recorder for each request and answers the client with its port. When the client's
    /// connection closes, the recording is saved under Audios/ and stored as an AudioInfo.
    /// </summary>
    public class ConnectionManager
    {
        private static readonly ConnectionManager _instance = new ConnectionManager();
        private readonly Dictionary<IConnection, RtpServer> _recorders = new Dictionary<IConnection, RtpServer>();

        private ConnectionManager()
        {
        }

        public static ConnectionManager GetInstance()
        {
            return _instance;
        }

        /// <summary>
        /// The address the server listens on; the recorders bind to it too.
        /// </summary>
        public String Host { get; set; }

        public void AddConnection(FRSMessage msg)
        {
            int port = PortManager.GetNextAvailableEventPort();
            RtpServer recorder = new RtpServer(msg.Server, port);
            recorder.Start();
            msg.Connection.UserData = msg;
            lock (_recorders)
            {
                _recorders[msg.Connection] = recorder;
            }
            msg.Connection.Disconnected += OnDisconnected;
            msg.Connection.BeginSend(new Packet(Encoding.UTF8.GetBytes(port.ToString())));
        }

        /// <summary>
        /// Disconnects every connection with a recording; each recording is saved as it closes.
        /// </summary>
        public void Teardown()
        {
            List<IConnection> connections;
            lock (_recorders)
            {
                connections = new List<IConnection>(_recorders.Keys);
            }
            foreach (IConnection connection in connections)
            {
                connection.BeginDisconnect();
            }
        }

        private void OnDisconnected(IConnection connection, Exception ex)
        {
            RtpServer recorder;
            lock (_recorders)
            {
                if (!_recorders.TryGetValue(connection, out recorder)) return;
                _recorders.Remove(connection);
            }
            FRSMessage msg = (FRSMessage)connection.UserData;
            DateTime now = DateTime.Now;
            String path = "Audios/" + now.ToString("yyyyMMdd") + "/" + msg.AudioID + "_" + msg.Dir + ".wav";
            if (recorder.Stop(path))
            {
                AudioInfo info = new AudioInfo();
                info.AudioID = msg.AudioID;
                info.Owner = msg.Owner;
                info.Dir = msg.Dir;
                info.Size = Math.Ceiling(new FileInfo(path).Length / 1024.0) + "KB";
                info.Path = path;
                info.CreateTime = now.ToString("yyyy-MM-dd HH:mm:ss");
                new AudioHandler().AddAudioInfo(info);
            }
        }
    }
}
