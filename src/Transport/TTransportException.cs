/*
 * Names how a transport failed; without a message, the type's name is used.
 */
namespace Thrift.Transport
{
    public class TTransportException : TException
    {
        /// <summary>
        /// ReadAll throws EndOfFile when the peer closes; Accept throws Interrupted once closed.
        /// </summary>
        public enum ExceptionType
        {
            Unknown,
            NotOpen,
            AlreadyOpen,
            EndOfFile,
            Interrupted
        }

        public TTransportException(ExceptionType type) : this(type, type.ToString())
        {
        }

        public TTransportException(ExceptionType type, string message) : base(message)
        {
            Type = type;
        }

        public ExceptionType Type { get; private set; }
    }
}
