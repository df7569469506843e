using Thrift.Protocol;
using Thrift.Transport;

namespace Thrift.Server
{
    /// <summary>
    /// Told by a server of its start and of each connection's life; calls come on the server's
    /// threads. An exception out of routineContext or processContext ends that connection only.
    /// </summary>
    public interface TServerEventHandler
    {
        /// <summary>
        /// Once, when Serve starts.
        /// </summary>
        void preServe();

        /// <summary>
        /// When a connection is accepted; the result is handed back in the other calls.
        /// </summary>
        object createContext(TProtocol input, TProtocol output);

        /// <summary>
        /// When the connection ends.
        /// </summary>
        void deleteContext(object serverContext, TProtocol input, TProtocol output);

        /// <summary>
        /// Every short while, as long as the connection waits for its next call.
        /// </summary>
        void routineContext(object serverContext);

        /// <summary>
        /// Before each call is processed.
        /// </summary>
        void processContext(object serverContext, TTransport transport);
    }
}
