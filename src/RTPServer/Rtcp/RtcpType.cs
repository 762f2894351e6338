/*
 * RTCP packet kinds with their wire packet type codes 200 through 204.
 */
namespace RecordServer.RTPServer.Rtcp
{
	public enum RtcpType
	{
		APP = 204,
		BYE = 203,
		SDES = 202,
		RR = 201,
		SR = 200
	}
}
