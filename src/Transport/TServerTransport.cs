namespace Thrift.Transport
{
    /// <summary>
    /// Listens from its construction on, so that clients can connect as soon as it exists.
    /// </summary>
    public abstract class TServerTransport
    {
        /// <summary>
        /// Waits for the next client; throws once Close has been called.
        /// </summary>
        public abstract TTransport Accept();

        /// <summary>
        /// Stops listening and ends a waiting Accept.
        /// </summary>
        public abstract void Close();
    }
}
