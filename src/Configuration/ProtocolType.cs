/*
 * Lists the wire encodings a configuration can select: binary or JSON.
 */
namespace Thrift.Configuration
{
    public enum ProtocolType
    {
        Binary,
        JSON
    }
}
