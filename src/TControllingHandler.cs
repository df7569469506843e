/*
 * Contract letting a handler hold and replace a reference to a server.
 */
using Thrift.Server;

namespace Thrift
{
    public interface TControllingHandler
    {
        TServer server { get; set; }
    }
}
