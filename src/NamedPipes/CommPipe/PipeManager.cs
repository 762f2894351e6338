using RecordServer.DataAPI;
using RecordServer.NamedPipes.InterProcessComm;
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;

namespace RecordServer.NamedPipes.CommPipe
{
    /// <summary>
    /// Serves the named pipe on a background thread, one client after another, for as long as the
    /// program runs. Each text line a local program writes is saved as an operation-log entry.
    /// </summary>
    public class PipeManager : IChannelManager
    {
        private readonly String _pipeName;

        public PipeManager(String pipeName)
        {
            _pipeName = pipeName;
        }

        public void Initialize()
        {
            Thread thread = new Thread(Serve);
            thread.IsBackground = true;
            thread.Start();
        }

        private void Serve()
        {
            while (true)
            {
                using (NamedPipeServerStream pipe = new NamedPipeServerStream(_pipeName, PipeDirection.InOut))
                {
                    try
                    {
                        pipe.WaitForConnection();
                        using (StreamReader reader = new StreamReader(pipe))
                        {
                            String line;
                            while ((line = reader.ReadLine()) != null)
                            {
                                LogInfoHandler.AddLog(line);
                            }
                        }
                    }
                    catch (IOException)
                    {
                        // A client that breaks off ends only its own turn.
                    }
                }
            }
        }
    }
}
