/*
 * Three server kinds a configuration can select, valued zero to two.
 */
namespace Thrift.Configuration
{
    public enum ServerType {
        Simple,
        Threaded,
        ThreadPool
    }
}
