using Thrift.Protocol;
using Thrift.Transport;

namespace Thrift.Server
{
    /// <summary>
    /// Serves one connection at a time, on the thread that runs Serve.
    /// </summary>
    public class TSimpleServer : TServer
    {
        public TSimpleServer(TProcessor processor, TServerTransport serverTransport, TProtocolFactory protocolFactory)
            : base(processor, serverTransport, protocolFactory)
        {
        }

        protected override void ServeConnection(TTransport client)
        {
            ServeCalls(client);
        }
    }
}
