using System;

namespace RecordServer.DataAPI
{
    /// <summary>
    /// One stored recording: Dir is "out" or "in", Size the file's size in KB.
    /// </summary>
    public class AudioInfo
    {
        public int Id { get; set; }
        public String AudioID { get; set; }
        public String Owner { get; set; }
        public String Dir { get; set; }
        public String Size { get; set; }
        public String Path { get; set; }
        public String CreateTime { get; set; }
    }
}
