/*
 * Copies the Win32 SECURITY_ATTRIBUTES layout in sequential field order so it can be marshalled to
 * native code.
 */
using System;
using System.Runtime.InteropServices;

namespace RecordServer.NamedPipes
{
	[StructLayout(LayoutKind.Sequential)]
	public struct SECURITY_ATTRIBUTES
	{
		public int nLength;

		public IntPtr lpSecurityDescriptor;

		public bool bInheritHandle;
	}
}
