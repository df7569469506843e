namespace Thrift.Proxy
{
    /// <summary>
    /// Base of generated clients; their Try methods ask the ThriftClientProxy before each call.
    /// </summary>
    public abstract class ClientProxy
    {
        protected ThriftClientProxy clientProxy;

        public void SetProxy(ThriftClientProxy _proxy)
        {
            clientProxy = _proxy;
        }
    }
}
