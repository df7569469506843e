namespace Thrift.Transport
{
    /// <summary>
    /// A byte stream to one peer that the protocols read and write.
    /// </summary>
    public abstract class TTransport
    {
        public abstract bool IsOpen { get; }

        public abstract void Open();

        public abstract void Close();

        /// <summary>
        /// Reads at least one byte and at most len, or 0 at the end of the stream.
        /// </summary>
        public abstract int Read(byte[] buf, int off, int len);

        /// <summary>
        /// Reads exactly len bytes, or throws EndOfFile.
        /// </summary>
        public int ReadAll(byte[] buf, int off, int len)
        {
            int got = 0;
            while (got < len)
            {
                int ret = Read(buf, off + got, len - got);
                if (ret <= 0)
                    throw new TTransportException(TTransportException.ExceptionType.EndOfFile, "Cannot read, Remote side has closed");
                got += ret;
            }
            return got;
        }

        public void Write(byte[] buf)
        {
            Write(buf, 0, buf.Length);
        }

        public abstract void Write(byte[] buf, int off, int len);

        /// <summary>
        /// Sends what has been written since the last flush.
        /// </summary>
        public virtual void Flush()
        {
        }

        /// <summary>
        /// Waits at most the given time for something to read; true when a read will not block,
        /// at the end of the stream too. A server calls it between calls.
        /// </summary>
        public virtual bool Peek(int millisecondsTimeout)
        {
            return true;
        }
    }
}
