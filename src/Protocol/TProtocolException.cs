/*
 * Signals malformed protocol input or a refused read or write, and carries a numeric code beside
 * the message so callers can tell the causes apart.
 */
namespace Thrift.Protocol
{
    public class TProtocolException : TException
    {
        /// <summary>
        /// The codes raised here mean bad data, a negative size, a wrong version and nesting that
        /// is too deep.
        /// </summary>
        public const int INVALID_DATA = 1;
        public const int NEGATIVE_SIZE = 2;
        public const int BAD_VERSION = 4;
        public const int DEPTH_LIMIT = 6;

        public TProtocolException(int type, string message) : base(message)
        {
            Type = type;
        }

        /// <summary>
        /// One of the codes above.
        /// </summary>
        public int Type { get; private set; }
    }
}
