/*
 * Contract for objects that write themselves out through a given protocol.
 */
namespace Thrift.Protocol
{
    public interface TAbstractBase
    {
        void Write(TProtocol tProtocol);
    }
}
