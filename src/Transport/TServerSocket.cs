/*
 * Accepts TCP clients on one port of every interface and wraps each in a TSocket; listening starts
 * in the constructor.
 */
using System.Net;
using System.Net.Sockets;

namespace Thrift.Transport
{
    public class TServerSocket : TServerTransport
    {
        private readonly TcpListener listener;

        /// <summary>
        /// Listens on every interface of this machine.
        /// </summary>
        public TServerSocket(int port)
        {
            listener = new TcpListener(IPAddress.Any, port);
            listener.Start();
        }

        public override TTransport Accept()
        {
            try
            {
                return new TSocket(listener.AcceptTcpClient());
            }
            catch (SocketException e)
            {
                // Stop makes a waiting AcceptTcpClient throw SocketException, which becomes
                // Interrupted, as the base class promises.
                throw new TTransportException(TTransportException.ExceptionType.Interrupted, e.Message);
            }
        }

        public override void Close()
        {
            listener.Stop();
        }
    }
}
