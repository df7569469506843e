/*
 * Five priority levels whose values rise from Lowest to Highest.
 */
namespace Thrift.Configuration
{
    public enum ServerPriority {
        Lowest, 
        Low, 
        Normal, 
        High,
        Highest
    }
}
