using System.IO;
using System.IO.Pipes;
using System.Threading;

namespace Thrift.Transport
{
    /// <summary>
    /// Serves a named pipe on this machine: one instance of the pipe always waits for the next
    /// client, so a client never finds the pipe missing between two accepts.
    /// </summary>
    public class TNamedPipeServerTransport : TServerTransport
    {
        private readonly string pipeName;
        private readonly ManualResetEvent closed = new ManualResetEvent(false);
        private NamedPipeServerStream waiting;
        private System.IAsyncResult waitingResult;

        public TNamedPipeServerTransport(string pipeName)
        {
            this.pipeName = pipeName;
            WaitForNext();
        }

        private void WaitForNext()
        {
            waiting = new NamedPipeServerStream(pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
                PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            waitingResult = waiting.BeginWaitForConnection(null, null);
        }

        public override TTransport Accept()
        {
            while (true)
            {
                // A disposed instance does not always end its wait, so Close signals an event of its own.
                WaitHandle.WaitAny(new WaitHandle[] { waitingResult.AsyncWaitHandle, closed });
                lock (closed)
                {
                    if (closed.WaitOne(0))
                        throw new TTransportException(TTransportException.ExceptionType.Interrupted, "Server transport closed");
                    NamedPipeServerStream connected = waiting;
                    System.IAsyncResult result = waitingResult;
                    WaitForNext();
                    try
                    {
                        connected.EndWaitForConnection(result);
                        return new TNamedPipeClientTransport(connected);
                    }
                    catch (IOException)
                    {
                        // The client left before it was served.
                        connected.Close();
                    }
                }
            }
        }

        public override void Close()
        {
            lock (closed)
            {
                closed.Set();
                waiting.Close();
            }
        }
    }
}
