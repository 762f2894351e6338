/*
 * Exercises several RecordServer helpers through their effects on disk, pipes and sockets: the
 * logger's daily file, the XML config reader, the named-pipe log channel, the event port allocator
 * and the app config writer. The tests work against paths relative to the working directory, such
 * as Logs, config-test.xml, Track.TRACK_FILE and RecordServer.exe.config, so they share that
 * directory's state. Fresh GUIDs keep messages, pipe names and keys apart from earlier runs.
 * Asynchronous results are polled through Wait.Until, which the socket server tests also use.
 */
using RecordServer.Config;
using RecordServer.Database;
using RecordServer.DataAPI;
using RecordServer.Log;
using RecordServer.NamedPipes.CommPipe;
using RecordServer.NamedPipes.InterProcessComm;
using RecordServer.Utils;
using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace RecordServer.Tests
{
    public class HelperTests
    {
        [Fact]
        public void LoggerTraceAppendsItsLineToTheDaysFile()
        {
            // A fresh GUID makes the message unique, so a matching last line can only come from
            // this call.
            string msg = Guid.NewGuid().ToString();

            Logger.Trace("HandleException", msg, LogType.ERROR);

            // The log file is named by today's date in yyyyMMdd form, and only its last line is
            // checked because Trace appends.
            string line = File.ReadAllLines(Path.Combine("Logs", DateTime.Now.ToString("yyyyMMdd") + ".log")).Last();
            Assert.Contains("ERROR", line);
            Assert.EndsWith("HandleException: " + msg, line);
        }

        [Fact]
        public void RecordServerConfigListReadsTheFileOrGivesAnEmptyList()
        {
            File.WriteAllText("config-test.xml",
                "<ArrayOfRecordServerConfig><RecordServerConfig><PipeName>rs</PipeName><ServerAddress>127.0.0.1</ServerAddress>" +
                "<Port>9100</Port><AuthName>admin</AuthName><AuthPwd>secret</AuthPwd></RecordServerConfig></ArrayOfRecordServerConfig>");

            // Single throws unless the file yields exactly one entry.
            RecordServerConfig config = RecordServerConfigList.Read("config-test.xml").Single();

            Assert.Equal("rs", config.PipeName);
            Assert.Equal("127.0.0.1", config.ServerAddress);
            Assert.Equal(9100, config.Port);
            Assert.Equal("secret", config.AuthPwd);
            // A file that does not exist gives an empty list rather than an exception.
            Assert.Empty(RecordServerConfigList.Read("missing.xml"));
        }

        [Fact]
        public void LinesWrittenDownThePipeBecomeLogEntries()
        {
            new SQLiteManager().OnCreate();
            // A unique pipe name keeps this server from clashing with another instance on the same
            // machine.
            string pipeName = "rs-" + Guid.NewGuid().ToString("N");
            string first = Guid.NewGuid().ToString(), second = Guid.NewGuid().ToString();
            IChannelManager pipeManager = new PipeManager(pipeName);
            pipeManager.Initialize();

            using (NamedPipeClientStream client = new NamedPipeClientStream(".", pipeName, PipeDirection.Out))
            {
                client.Connect(5000);
                // Disposing the writer flushes both lines and closes the client stream.
                using (StreamWriter writer = new StreamWriter(client))
                {
                    writer.WriteLine(first);
                    writer.WriteLine(second);
                }
            }

            // The pipe is read asynchronously, so the check polls until both lines appear as
            // entries whose Action is the line's text.
            Assert.True(Wait.Until(() => LogInfoHandler.GetLogInfos().Count(l => l.Action == first || l.Action == second) == 2));
        }

        [Fact]
        public void PortManagerHandsOutAFreeEvenEventPortOnceEach()
        {
            // The last port is odd and free, and the even port after it is in use.
            int busyPort = 20002;
            using (UdpClient busy = new UdpClient(new IPEndPoint(IPAddress.Loopback, busyPort)))
            {
                TrackList trackList = new TrackList();
                trackList.Add(new Track { LastPort = busyPort - 1 });
                trackList.Write(Track.TRACK_FILE);

                // With last port 20001 and 20002 taken, the first port must be even and above
                // 20002, such as 20004; the second must be higher still, so the same port is not
                // handed out twice.
                int port = PortManager.GetNextAvailableEventPort();
                int next = PortManager.GetNextAvailableEventPort();

                Assert.True(port > busyPort);
                Assert.Equal(0, port % 2);
                Assert.True(next > port);
            }
        }

        [Fact]
        public void SetAppConfigAddsAKeyTheFileLacks()
        {
            // The key is unique, so finding it afterwards shows SetAppConfig added it rather than
            // found it already there.
            string key = "TEST_" + Guid.NewGuid().ToString("N");

            ConfigUtils.SetAppConfig(key, "added");

            Assert.Contains(key, File.ReadAllText("RecordServer.exe.config"));
        }
    }

    internal static class Wait
    {
        /// <summary>
        /// Polls up to 100 times with 50 ms sleeps, about 5 s in all, then checks once more so a
        /// condition that turns true during the last sleep is still reported.
        /// </summary>
        public static bool Until(Func<bool> done)
        {
            for (int i = 0; i < 100 && !done(); i++)
            {
                Thread.Sleep(50);
            }
            return done();
        }
    }
}
