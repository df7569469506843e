/*
 * Makes a protocol for a transport; TServer asks it for separate input and output protocols on
 * each connection.
 */
using Thrift.Transport;

namespace Thrift.Protocol
{
    public interface TProtocolFactory
    {
        TProtocol GetProtocol(TTransport trans);
    }
}
