using System;
using System.IO;
using System.IO.Pipes;

namespace Thrift.Transport
{
    /// <summary>
    /// A client of a named pipe on this machine, or a connection that TNamedPipeServerTransport
    /// accepted.
    /// </summary>
    public class TNamedPipeClientTransport : TStreamTransport
    {
        /// <summary>
        /// How long Open waits for the pipe to exist or to have a free instance.
        /// </summary>
        public const int ConnectTimeoutInMilliSeconds = 500;

        private readonly string pipeName;

        public TNamedPipeClientTransport(string pipeName)
        {
            this.pipeName = pipeName;
        }

        internal TNamedPipeClientTransport(PipeStream connected)
        {
            stream = connected;
        }

        public override void Open()
        {
            if (IsOpen)
                throw new TTransportException(TTransportException.ExceptionType.AlreadyOpen, "Pipe already connected");
            NamedPipeClientStream client = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut);
            try
            {
                client.Connect(ConnectTimeoutInMilliSeconds);
            }
            catch (Exception e) when (e is TimeoutException || e is IOException)
            {
                client.Close();
                throw new TTransportException(TTransportException.ExceptionType.NotOpen, e.Message);
            }
            stream = client;
        }
    }
}
