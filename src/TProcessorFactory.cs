/*
 * Supplies a processor for a given transport; the server argument defaults to null.
 */
using Thrift.Transport;
using Thrift.Server;

namespace Thrift
{
    public interface TProcessorFactory
    {
        TProcessor GetProcessor(TTransport trans,TServer server=null);
    }
}
