using System;
using System.IO;
using System.Threading.Tasks;

namespace Thrift.Transport
{
    /// <summary>
    /// A transport over a connected stream, the base of the socket and named pipe transports.
    /// Writes wait in a buffer until Flush; reads fill a buffer of their own, so that Peek can wait
    /// for the next bytes with a timeout.
    /// </summary>
    public abstract class TStreamTransport : TTransport
    {
        protected Stream stream;

        private readonly MemoryStream writeBuffer = new MemoryStream();
        private readonly byte[] readBuffer = new byte[4096];
        private int readPos;
        private int readLen;
        private Task<int> pendingRead;

        public override bool IsOpen
        {
            get { return stream != null; }
        }

        public override void Close()
        {
            Stream s = stream;
            stream = null;
            pendingRead = null;
            readPos = readLen = 0;
            writeBuffer.SetLength(0);
            if (s != null)
                s.Close();
        }

        private Stream OpenStream()
        {
            Stream s = stream;
            if (s == null)
                throw new TTransportException(TTransportException.ExceptionType.NotOpen, "Transport not open");
            return s;
        }

        public override bool Peek(int millisecondsTimeout)
        {
            if (readPos < readLen)
                return true;
            Task<int> read = pendingRead ?? (pendingRead = OpenStream().ReadAsync(readBuffer, 0, readBuffer.Length));
            try
            {
                return read.Wait(millisecondsTimeout);
            }
            catch (AggregateException)
            {
                // The read failed: the next Read throws rather than blocks.
                return true;
            }
        }

        /// <summary>
        /// Reads synchronously unless Peek left a read pending.
        /// </summary>
        public override int Read(byte[] buf, int off, int len)
        {
            if (readPos == readLen)
            {
                Stream s = OpenStream();
                Task<int> read = pendingRead;
                pendingRead = null;
                readPos = readLen = 0;
                try
                {
                    readLen = read != null ? read.GetAwaiter().GetResult() : s.Read(readBuffer, 0, readBuffer.Length);
                }
                catch (Exception e)
                {
                    throw new TTransportException(TTransportException.ExceptionType.Unknown, e.Message);
                }
            }
            int count = Math.Min(len, readLen - readPos);
            Buffer.BlockCopy(readBuffer, readPos, buf, off, count);
            readPos += count;
            return count;
        }

        public override void Write(byte[] buf, int off, int len)
        {
            writeBuffer.Write(buf, off, len);
        }

        public override void Flush()
        {
            Stream s = OpenStream();
            try
            {
                s.Write(writeBuffer.GetBuffer(), 0, (int)writeBuffer.Length);
                s.Flush();
            }
            catch (Exception e)
            {
                throw new TTransportException(TTransportException.ExceptionType.Unknown, e.Message);
            }
            finally
            {
                writeBuffer.SetLength(0);
            }
        }
    }
}
