/*
 * A channel that is started once through Initialize, as PipeManager does.
 */
namespace RecordServer.NamedPipes.InterProcessComm
{
    public interface IChannelManager
    {
        void Initialize();
    }
}
