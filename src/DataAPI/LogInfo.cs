using System;

namespace RecordServer.DataAPI
{
    /// <summary>
    /// One operation-log entry; Remark is the note the user may edit on the Log page.
    /// </summary>
    public class LogInfo
    {
        public int Id { get; set; }
        public String Action { get; set; }
        public String Remark { get; set; }
        public String CreateTime { get; set; }
    }
}
