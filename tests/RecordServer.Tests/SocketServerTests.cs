/*
 * Drives the socket server end to end on loopback: a client sends a text request of audio ID,
 * owner and direction, gets back an even RTP port, and streams RTP packets to it over UDP. When
 * the client disconnects or ConnectionManager.Teardown runs, the recording is expected as a WAV
 * file with a matching AudioInfo row. The constructor picks a free port, and every test calls
 * StartServer first because Dispose tears down the shared ConnectionManager and stops _server.
 * Further tests check the connection limit and the request size limit and format.
 */
using NAudio.Wave;
using RecordServer.Database;
using RecordServer.DataAPI;
using RecordServer.SocketServer;
using RecordServer.SocketServer.Basic;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace RecordServer.Tests
{
    /// <summary>
    /// The socket server joined to the ConnectionManager as MainWindow.StartServer joins them, on
    /// 127.0.0.1.
    /// </summary>
    public class SocketServerTests : IDisposable
    {
        private const string HOST = "127.0.0.1";
        private readonly int _port;
        private SocketServer<FRSMessage> _server;

        public SocketServerTests()
        {
            new SQLiteManager().OnCreate();
            // Binding to port 0 lets the OS choose a free port; the listener stops at once so the
            // server can bind that same port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            _port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }

        /// <summary>
        /// The defaults give a 100 KB message limit and 20000 connections; tests lower one of them
        /// to reach a limit.
        /// </summary>
        private void StartServer(int maxMsgSize = 100 * 1024, int maxConnections = 20000)
        {
            // ConnectionManager is a singleton shared across tests, which is why Dispose tears it
            // down.
            ConnectionManager connectionManager = ConnectionManager.GetInstance();
            connectionManager.Host = HOST;
            _server = new SocketServer<FRSMessage>(connectionManager, HOST, _port, 8192, 8192, maxMsgSize, maxConnections);
            _server.Start();
        }

        public void Dispose()
        {
            ConnectionManager.GetInstance().Teardown();
            _server.Stop();
        }

        private TcpClient Connect()
        {
            TcpClient client = new TcpClient(HOST, _port);
            client.ReceiveTimeout = 5000;
            return client;
        }

        /// <summary>
        /// Sends a request and returns the answered RTP port.
        /// </summary>
        private int Request(TcpClient client, string request)
        {
            byte[] data = Encoding.UTF8.GetBytes(request);
            client.GetStream().Write(data, 0, data.Length);
            byte[] answer = new byte[16];
            // The answer is taken from a single Read of at most 16 bytes and parsed as a decimal
            // port, so it has to arrive in one segment.
            return int.Parse(Encoding.UTF8.GetString(answer, 0, client.GetStream().Read(answer, 0, answer.Length)));
        }

        private static void SendRtp(int port, byte payloadType, ushort sequenceNumber, byte sample)
        {
            // A 12-byte RTP header plus two payload bytes; 0x80 sets version 2 with no padding,
            // extension or CSRCs.
            byte[] packet = new byte[14];
            packet[0] = 0x80;
            packet[1] = payloadType;
            // The sequence number goes in network byte order, so 258 gives 0x01, 0x02; timestamp
            // and SSRC stay zero.
            packet[2] = (byte)(sequenceNumber >> 8);
            packet[3] = (byte)sequenceNumber;
            // Both payload bytes carry the same sample, so each packet's place in the saved audio
            // is easy to read off.
            packet[12] = packet[13] = sample;
            using (UdpClient udp = new UdpClient())
            {
                udp.Send(packet, packet.Length, HOST, port);
            }
        }

        private static bool IsClosedByServer(TcpClient client)
        {
            try
            {
                // A zero-byte read means the server closed the connection; a reset or the 5 s
                // receive timeout surfaces as IOException and also counts as closed.
                return client.GetStream().Read(new byte[16], 0, 16) == 0;
            }
            catch (IOException)
            {
                return true;
            }
        }

        private static AudioInfo WaitForRecording(string audioId)
        {
            AudioInfo info = null;
            // Returns null if no row appears within Wait.Until's polling; SingleOrDefault throws
            // if the ID appears twice.
            Wait.Until(() => (info = new AudioHandler().GetAudioInfos().SingleOrDefault(a => a.AudioID == audioId)) != null);
            return info;
        }

        [Fact]
        public void RecordingIsSavedInSequenceOrderWhenTheClientDisconnects()
        {
            StartServer();
            string audioId = Guid.NewGuid().ToString("N");
            using (TcpClient client = Connect())
            {
                // The request is ID|owner|direction, and the direction becomes the file name
                // suffix, as the path check below shows.
                int rtpPort = Request(client, audioId + "|alice|out");
                Assert.Equal(0, rtpPort % 2);
                // Packets go out as sequence 2, 0, 1 carrying samples 3, 1, 2; payload type 0 is
                // mu-law in the RTP profile.
                SendRtp(rtpPort, 0, 2, 3);
                SendRtp(rtpPort, 0, 0, 1);
                SendRtp(rtpPort, 0, 1, 2);
            }

            AudioInfo info = WaitForRecording(audioId);
            Assert.Equal("Audios/" + DateTime.Now.ToString("yyyyMMdd") + "/" + audioId + "_out.wav", info.Path);
            Assert.Equal("alice", info.Owner);
            using (WaveFileReader reader = new WaveFileReader(info.Path))
            {
                Assert.Equal(WaveFormatEncoding.MuLaw, reader.WaveFormat.Encoding);
                Assert.Equal(8000, reader.WaveFormat.SampleRate);
                byte[] samples = new byte[16];
                // Samples read back as 1,1,2,2,3,3, so the server orders packets by sequence
                // number, not by arrival.
                Assert.Equal(new byte[] { 1, 1, 2, 2, 3, 3 }, samples.Take(reader.Read(samples, 0, samples.Length)));
            }
        }

        [Fact]
        public void TeardownSavesOpenRecordingsAndSkipsThoseWithoutPackets()
        {
            StartServer();
            string alaw = Guid.NewGuid().ToString("N"), silent = Guid.NewGuid().ToString("N");
            using (TcpClient first = Connect())
            using (TcpClient second = Connect())
            {
                // Payload type 8 is A-law; the silent connection gets a port but never any
                // packets.
                SendRtp(Request(first, alaw + "|bob|in"), 8, 7, 5);
                Request(second, silent + "|bob|in");

                // Teardown runs while both clients are still open, so it has to close them and
                // save the open recording itself.
                ConnectionManager.GetInstance().Teardown();

                Assert.True(IsClosedByServer(first));
                Assert.True(IsClosedByServer(second));
            }

            using (WaveFileReader reader = new WaveFileReader(WaitForRecording(alaw).Path))
            {
                Assert.Equal(WaveFormatEncoding.ALaw, reader.WaveFormat.Encoding);
            }
            // A recording that received no packets leaves no row.
            Assert.DoesNotContain(new AudioHandler().GetAudioInfos(), a => a.AudioID == silent);
        }

        [Fact]
        public void ConnectionOverTheLimitIsDisconnected()
        {
            StartServer(maxConnections: 1);
            using (TcpClient first = Connect())
            {
                // Waiting until the first connection is counted makes sure the second one is the
                // one over the limit.
                Assert.True(Wait.Until(() => _server.CountConnection() == 1));
                using (TcpClient second = Connect())
                {
                    Assert.True(IsClosedByServer(second));
                }
                // The first connection is still served after the rejected one.
                Assert.True(Request(first, "a|b|out") > 0);
            }
        }

        [Theory]
        [InlineData("0123456789|alice|out")]
        [InlineData("no-fields")]
        public void RequestOverTheSizeLimitOrMalformedEndsItsConnection(string request)
        {
            StartServer(maxMsgSize: 16);
            using (TcpClient client = Connect())
            {
                byte[] data = Encoding.UTF8.GetBytes(request);
                client.GetStream().Write(data, 0, data.Length);

                Assert.True(IsClosedByServer(client));
            }
        }
    }
}
