/*
 * Hands out local port numbers by scanning upward from a value saved in Track.xml and skipping any
 * port NetworkUtil reports in use. The saved value is LastPort on the first Track of a TrackList
 * written with XmlSerializer. Each allocation reads that file and writes it back with the next
 * start point. The scan starts at 10000 when there is no saved value, and the stored value wraps
 * back to 10000 once it passes 60000.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Threading;

namespace RecordServer.Utils
{
    public static class PortManager
    {
        /// <summary>
        /// Returns 10000 when the file is missing, the list is empty or LastPort is 0, the int
        /// default when it was never set.
        /// </summary>
        private static int GetLastPort()
        {
            TrackList trackList = TrackList.Read(Track.TRACK_FILE);
            
            if (trackList.Count == 0)
            {
                return 10000;
            }
            else
            {
                int port = trackList[0].LastPort;
                if (port == 0)
                {
                    return 10000;
                }
                return port;
            }
        }
        /// <summary>
        /// Creates the first Track when the list is empty. For example, storing 60001 writes 10000,
        /// so the next scan starts over.
        /// </summary>
        private static void RemarkLastPort(int port)
        {
            TrackList trackList = TrackList.Read(Track.TRACK_FILE);
            Track track = null;
            if (trackList.Count == 0)
            {
                track = new Track();
                trackList.Add(track);
            }
            else
            {
                track = trackList[0];
            }
            if (port > 60000)
                track.LastPort = 10000;
            else
                track.LastPort = port;

            trackList.Write(Track.TRACK_FILE);
        }
        /// <summary>
        /// Example: with 10000 stored and 10000 and 10001 in use, this returns 10002 and stores
        /// 10003.
        /// </summary>
        public static int GetNextAvailablePort()
        {
            int port = GetLastPort();
            int nextPort = port;
            while (NetworkUtil.PortInUse(nextPort))
            {
                nextPort = Interlocked.Increment(ref port);
            }
            RemarkLastPort(nextPort + 1);

            return nextPort;
        }
        /// <summary>
        /// Example: if GetNextAvailablePort returns 10003, 10004 is tried next; if it is free it is
        /// returned and 10005 overwrites the value stored earlier.
        /// </summary>
        public static int GetNextAvailableEventPort()
        {
            int port = GetNextAvailablePort();
            while (port % 2 != 0 || NetworkUtil.PortInUse(port))
            {
                port++;
            }

            RemarkLastPort(port + 1);

            return port;
        }
    }
    [Serializable()]
    public class Track
    {
        /// <summary>
        /// A relative path, resolved against the process's current directory.
        /// </summary>
        public const string TRACK_FILE = @"Track.xml";
        public string LastIP { get; set; }
        public int Port { get; set; }
        public int LastPort { get; set; }
    }
    [Serializable()]
    public class TrackList : BindingList<Track>
    {
        /// <summary>
        /// Created once and reused by both Read and Write.
        /// </summary>
        static XmlSerializer serializer = new XmlSerializer(typeof(TrackList));
        /// <summary>
        /// A missing file yields an empty list, and a file that cannot be parsed makes Deserialize
        /// throw.
        /// </summary>
        public static TrackList Read(string file)
        {
            TrackList trackList = null;
            if (File.Exists(file))
            {
                using (var stream = File.OpenRead(file))
                {
                    trackList = (TrackList)serializer.Deserialize(stream);
                }
            }
            else
            {
                trackList = new TrackList();
            }
            return trackList;
        }
        public void Write(string file)
        {
            // A bare file name gives an empty directory, so no directory is created; if creation
            // fails, the error is swallowed and File.Open below reports it.
            var parentDir = Path.GetDirectoryName(file);
            if (!string.IsNullOrEmpty(parentDir) && !Directory.Exists(parentDir))
            {
                try
                {
                    Directory.CreateDirectory(parentDir);
                }
                catch
                {
                }
            }

            // FileMode.Create truncates an existing file, so leftover text from a longer earlier
            // write cannot remain.
            using (var stream = File.Open(file, FileMode.Create))
            {
                serializer.Serialize(stream, this);
            }
        }
    }
}
