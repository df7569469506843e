/*
 * Connects to a host and port in Open, or wraps an accepted client; the base class buffers reads
 * and writes over the client's network stream.
 */
using System.Net.Sockets;

namespace Thrift.Transport
{
    /// <summary>
    /// A TCP client, or a connection that TServerSocket accepted.
    /// </summary>
    public class TSocket : TStreamTransport
    {
        private readonly string host;
        private readonly int port;
        private TcpClient client;

        public TSocket(string host, int port)
        {
            this.host = host;
            this.port = port;
        }

        internal TSocket(TcpClient client)
        {
            this.client = client;
            // Already connected, so IsOpen holds without Open.
            stream = client.GetStream();
        }

        public override void Open()
        {
            if (IsOpen)
                throw new TTransportException(TTransportException.ExceptionType.AlreadyOpen, "Socket already connected");
            try
            {
                // Resolves the host and connects at once, blocking until it is done.
                client = new TcpClient(host, port);
            }
            catch (SocketException e)
            {
                throw new TTransportException(TTransportException.ExceptionType.NotOpen, e.Message);
            }
            stream = client.GetStream();
        }

        public override void Close()
        {
            // The base closes the stream and clears its buffers; nulling client lets Close run
            // again harmlessly.
            base.Close();
            if (client != null)
                client.Close();
            client = null;
        }
    }
}
