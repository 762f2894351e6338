using NAudio.Wave;
using RecordServer.RTPServer.Rtp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace RecordServer.RTPServer
{
    /// <summary>
    /// Records the G.711 RTP stream sent to host:port. Stop writes the packets, in sequence order,
    /// as an 8 kHz mono WAV: A-law for payload type 8, else mu-law.
    /// </summary>
    public class RtpServer
    {
        private const int PAYLOAD_PCMA = 8;
        private const int SAMPLE_RATE = 8000;
        private const int MAX_DATAGRAM = 65536;
        private const int POLL_MICROSECONDS = 100000;

        private readonly IPEndPoint _endPoint;
        private readonly List<RtpPacket> _packets = new List<RtpPacket>();
        private Socket _socket = null;
        private Thread _thread = null;
        private volatile bool _running = false;

        public RtpServer(String host, int port)
        {
            _endPoint = new IPEndPoint(IPAddress.Parse(host), port);
        }

        public void Start()
        {
            _socket = new Socket(_endPoint.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
            _socket.Bind(_endPoint);
            _running = true;
            _thread = new Thread(Receive);
            _thread.IsBackground = true;
            _thread.Start();
        }

        /// <summary>
        /// Reads until stopped, then what is still queued, so packets sent before the stop count.
        /// </summary>
        private void Receive()
        {
            byte[] buffer = new byte[MAX_DATAGRAM];
            while (_running || _socket.Available > 0)
            {
                if (!_socket.Poll(POLL_MICROSECONDS, SelectMode.SelectRead)) continue;
                int length = _socket.Receive(buffer);
                try
                {
                    _packets.Add(new RtpPacket(buffer, length));
                }
                catch (ArgumentException)
                {
                    // Not an RTP packet: dropped.
                }
            }
        }

        /// <summary>
        /// Stops recording and writes the WAV to path. Returns false, writing nothing, when no
        /// packet came.
        /// </summary>
        public bool Stop(String path)
        {
            _running = false;
            _thread.Join();
            _socket.Close();
            if (_packets.Count == 0) return false;

            _packets.Sort(new PacketComparer());
            WaveFormat format = _packets[0].PayloadType == PAYLOAD_PCMA
                ? WaveFormat.CreateALawFormat(SAMPLE_RATE, 1)
                : WaveFormat.CreateMuLawFormat(SAMPLE_RATE, 1);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (WaveFileWriter writer = new WaveFileWriter(path, format))
            {
                foreach (RtpPacket packet in _packets)
                {
                    writer.Write(packet.Payload, 0, packet.Payload.Length);
                }
            }
            return true;
        }
    }
}
