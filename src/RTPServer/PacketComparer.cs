/*
 * Orders RTP packets by sequence number: comparing 5 with 7 yields -2, so 5 sorts first.
 */
using System.Collections.Generic;
using RecordServer.RTPServer.Rtp;

namespace RecordServer.RTPServer
{
    class PacketComparer:IComparer<RtpPacket>
    {
        public virtual int Compare(RtpPacket x, RtpPacket y)
        {
            return x.SequenceNumber - y.SequenceNumber;
        }
    }
}
