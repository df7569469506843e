/*
 * Starts a new thread for each accepted connection and runs its calls there, so ServeConnection
 * returns at once and connections are served side by side.
 */
using System.Threading;
using Thrift.Protocol;
using Thrift.Transport;

namespace Thrift.Server
{
    /// <summary>
    /// Serves each connection on a new thread of its own.
    /// </summary>
    public class TThreadedServer : TServer
    {
        public TThreadedServer(TProcessor processor, TServerTransport serverTransport, TProtocolFactory protocolFactory)
            : base(processor, serverTransport, protocolFactory)
        {
        }

        protected override void ServeConnection(TTransport client)
        {
            Thread thread = new Thread(() => ServeCalls(client));
            // Background, so an open connection does not keep the process running.
            thread.IsBackground = true;
            thread.Start();
        }
    }
}
