/*
 * Parses one request line into its three fields, after which the caller sets Connection and
 * Server.
 */
using RecordServer.SocketServer.Basic;
using System;

namespace RecordServer.SocketServer
{
    /// <summary>
    /// A recording request, "AudioID|Owner|Dir" with Dir "out" or "in".
    /// </summary>
    public class FRSMessage : IMessage
    {
        public FRSMessage(String text)
        {
            // For "a1|bob|out" followed by a newline, Trim drops the newline and the fields are
            // a1, bob and out. Extra fields are ignored, and "a1|bob" throws.
            String[] fields = text.Trim().Split('|');
            if (fields.Length < 3)
            {
                throw new FormatException("a request is AudioID|Owner|Dir: " + text);
            }
            AudioID = fields[0];
            Owner = fields[1];
            Dir = fields[2];
        }

        public String AudioID { get; private set; }
        public String Owner { get; private set; }
        public String Dir { get; private set; }

        public IConnection Connection { get; set; }
        public String Server { get; set; }
    }
}
