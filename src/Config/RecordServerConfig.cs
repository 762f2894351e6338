/*
 * Reads the list of server start settings from an XML file with XmlSerializer. Each
 * RecordServerConfig is one element of RecordServerConfigList, and CONFIG_FILE names the file that
 * list is normally read from.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;

namespace RecordServer.Config
{
    /// <summary>
    /// The start settings that the program launching the server writes to RecordServerConfig.xml.
    /// </summary>
    [Serializable()]
    public class RecordServerConfig
    {
        public const string CONFIG_FILE = @"RecordServerConfig.xml";
        public string PipeName { get; set; }
        public string ServerAddress { get; set; }
        public int Port { get; set; }
        public string AuthName { get; set; }
        public string AuthPwd { get; set; }
    }
    [Serializable()]
    public class RecordServerConfigList : BindingList<RecordServerConfig>
    {
        /// <summary>
        /// Built once for the list type and shared by every Read call.
        /// </summary>
        static XmlSerializer serializer = new XmlSerializer(typeof(RecordServerConfigList));
        public static RecordServerConfigList Read(string file)
        {
            if (!File.Exists(file))
            {
                // A missing file yields an empty list rather than an error.
                return new RecordServerConfigList();
            }
            using (var stream = File.OpenRead(file))
            {
                return (RecordServerConfigList)serializer.Deserialize(stream);
            }
        }
    }
}
