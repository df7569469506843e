using System;

namespace Thrift
{
    /// <summary>
    /// The base of the exceptions that Thrift raises.
    /// </summary>
    public class TException : Exception
    {
        public TException()
        {
        }

        public TException(string message) : base(message)
        {
        }
    }
}
