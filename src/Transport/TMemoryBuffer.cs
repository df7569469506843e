using System;
using System.IO;
using Thrift.Protocol;

namespace Thrift.Transport
{
    /// <summary>
    /// A transport over bytes in memory, to write a struct into a byte array and read it back.
    /// </summary>
    public class TMemoryBuffer : TTransport
    {
        private readonly MemoryStream byteStream;

        public TMemoryBuffer()
        {
            byteStream = new MemoryStream();
        }

        public TMemoryBuffer(byte[] buf)
        {
            byteStream = new MemoryStream(buf);
        }

        public override bool IsOpen
        {
            get { return true; }
        }

        public override void Open()
        {
        }

        public override void Close()
        {
        }

        public override int Read(byte[] buf, int off, int len)
        {
            return byteStream.Read(buf, off, len);
        }

        public override void Write(byte[] buf, int off, int len)
        {
            byteStream.Write(buf, off, len);
        }

        /// <summary>
        /// The bytes of s written with the protocol P.
        /// </summary>
        public static byte[] Serialize<P>(TAbstractBase s) where P : TProtocol
        {
            TMemoryBuffer trans = new TMemoryBuffer();
            s.Write((P)Activator.CreateInstance(typeof(P), trans));
            return trans.byteStream.ToArray();
        }

        /// <summary>
        /// A new object of the given TBase type, read from buf with the protocol P.
        /// </summary>
        public static object DeSerialize<P>(byte[] buf, Type type) where P : TProtocol
        {
            TBase result = (TBase)Activator.CreateInstance(type);
            result.Read((P)Activator.CreateInstance(typeof(P), new TMemoryBuffer(buf)));
            return result;
        }
    }
}
