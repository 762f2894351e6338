/*
 * Callback for received data: a byte segment plus how many bytes were read.
 */
using System;

namespace RecordServer.SocketServer.Basic
{
	public delegate void MessageProcessHandler(ArraySegment<byte> buffer, int readlength);
}
