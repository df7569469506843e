namespace Thrift.Protocol
{
    public interface TBase : TAbstractBase
    {
        /// <summary>
        /// Reads this object from the given protocol.
        /// </summary>
        void Read(TProtocol tProtocol);
    }
}
