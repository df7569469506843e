/*
 * Two transport kinds, named pipe or socket, for configuration to choose.
 */
namespace Thrift.Configuration
{
    public enum TransportType  {
        NamedPipe,
        Socket
    }
}
