using System;

namespace RecordServer.RTPServer.Rtp
{
	/// <summary>
	/// An RTP packet read from its fixed header: the payload follows the 12 header bytes and the
	/// CSRC list.
	/// </summary>
	public class RtpPacket
	{
		private const int HEADER_SIZE = 12;

		public RtpPacket(byte[] data, int length)
		{
			int offset = HEADER_SIZE + (data[0] & 0x0F) * 4;
			if (length < offset)
			{
				throw new ArgumentException("shorter than its RTP header");
			}
			PayloadType = data[1] & 0x7F;
			SequenceNumber = (ushort)((data[2] << 8) | data[3]);
			Payload = new byte[length - offset];
			Buffer.BlockCopy(data, offset, Payload, 0, Payload.Length);
		}

		public int PayloadType { get; private set; }

		public ushort SequenceNumber { get; private set; }

		public byte[] Payload { get; private set; }
	}
}
