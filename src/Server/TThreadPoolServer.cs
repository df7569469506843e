using System.Threading;
using Thrift.Protocol;
using Thrift.Transport;

namespace Thrift.Server
{
    /// <summary>
    /// Serves each connection on a thread of the thread pool.
    /// </summary>
    public class TThreadPoolServer : TServer
    {
        /// <summary>
        /// The pool threads kept ready: a connection holds its thread for as long as it lasts.
        /// </summary>
        public const int MinThreadPoolThreads = 10;

        public TThreadPoolServer(TProcessor processor, TServerTransport serverTransport, TProtocolFactory protocolFactory)
            : base(processor, serverTransport, protocolFactory)
        {
            int workers, ports;
            ThreadPool.GetMinThreads(out workers, out ports);
            if (workers < MinThreadPoolThreads)
                ThreadPool.SetMinThreads(MinThreadPoolThreads, ports);
        }

        protected override void ServeConnection(TTransport client)
        {
            ThreadPool.QueueUserWorkItem(state => ServeCalls(client));
        }
    }
}
