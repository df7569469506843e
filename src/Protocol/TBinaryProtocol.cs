/*
 * Writes and reads Thrift values as raw bytes on a transport. Numbers go out most significant byte
 * first through one shared 8-byte buffer; struct, field, list, map and set ends write nothing,
 * since counts and a Stop marker already frame them. A message opens with a version word holding
 * the message type, then the name and the sequence id; reading rejects any other opening. A
 * negative size read from the wire is rejected before it is used.
 */
using System;
using Thrift.Transport;

namespace Thrift.Protocol
{
    /// <summary>
    /// Thrift's binary protocol: big-endian numbers, length-prefixed strings, and messages in the
    /// strict form with a version word.
    /// </summary>
    public class TBinaryProtocol : TProtocol
    {
        protected const uint VERSION_MASK = 0xffff0000;
        protected const uint VERSION_1 = 0x80010000;

        /// <summary>
        /// Every fixed-size read and write of this instance reuses this buffer.
        /// </summary>
        private readonly byte[] buffer = new byte[8];

        public class Factory : TProtocolFactory
        {
            public TProtocol GetProtocol(TTransport trans)
            {
                return new TBinaryProtocol(trans);
            }
        }

        public TBinaryProtocol(TTransport trans) : base(trans)
        {
        }

        public override void WriteMessageBegin(TMessage message)
        {
            // A Call, type 1, gives 0x80010000 | 1 = 0x80010001, whose top bit makes the int
            // negative on the wire.
            WriteI32((int)(VERSION_1 | (uint)message.Type));
            WriteString(message.Name);
            WriteI32(message.SeqID);
        }

        public override void WriteMessageEnd()
        {
        }

        public override void WriteStructBegin(TStruct struc)
        {
        }

        public override void WriteStructEnd()
        {
        }

        public override void WriteFieldBegin(TField field)
        {
            // Only the type byte and the id are written; field names never appear in binary.
            WriteByte((sbyte)field.Type);
            WriteI16(field.ID);
        }

        public override void WriteFieldEnd()
        {
        }

        public override void WriteFieldStop()
        {
            WriteByte((sbyte)TType.Stop);
        }

        public override void WriteMapBegin(TMap map)
        {
            WriteByte((sbyte)map.KeyType);
            WriteByte((sbyte)map.ValueType);
            WriteI32(map.Count);
        }

        public override void WriteMapEnd()
        {
        }

        public override void WriteListBegin(TList list)
        {
            WriteByte((sbyte)list.ElementType);
            WriteI32(list.Count);
        }

        public override void WriteListEnd()
        {
        }

        public override void WriteSetBegin(TSet set)
        {
            WriteByte((sbyte)set.ElementType);
            WriteI32(set.Count);
        }

        public override void WriteSetEnd()
        {
        }

        public override void WriteBool(bool b)
        {
            // Any byte other than 1 reads back as false.
            WriteByte(b ? (sbyte)1 : (sbyte)0);
        }

        public override void WriteByte(sbyte b)
        {
            buffer[0] = (byte)b;
            trans.Write(buffer, 0, 1);
        }

        public override void WriteI16(short i16)
        {
            WriteBigEndian(i16, 2);
        }

        public override void WriteI32(int i32)
        {
            WriteBigEndian(i32, 4);
        }

        public override void WriteI64(long i64)
        {
            WriteBigEndian(i64, 8);
        }

        public override void WriteDouble(double d)
        {
            WriteI64(BitConverter.DoubleToInt64Bits(d));
        }

        public override void WriteBinary(byte[] b)
        {
            WriteI32(b.Length);
            trans.Write(b, 0, b.Length);
        }

        private void WriteBigEndian(long value, int size)
        {
            // Fills from the last byte backwards: 0x01020304 with size 4 leaves bytes 01 02 03 04.
            for (int i = size - 1; i >= 0; i--, value >>= 8)
                buffer[i] = (byte)value;
            trans.Write(buffer, 0, size);
        }

        public override TMessage ReadMessageBegin()
        {
            int size = ReadI32();
            // A non-negative first word is the older form without a version word, and it is
            // refused, as is a top half other than VERSION_1.
            if (size >= 0 || ((uint)size & VERSION_MASK) != VERSION_1)
                throw new TProtocolException(TProtocolException.BAD_VERSION, "Bad version in ReadMessageBegin: " + size);
            // The low byte holds the type, so 0x80010002 reads as type 2.
            TMessageType type = (TMessageType)(size & 0x000000ff);
            string name = ReadString();
            return new TMessage(name, type, ReadI32());
        }

        public override void ReadMessageEnd()
        {
        }

        public override TStruct ReadStructBegin()
        {
            return new TStruct();
        }

        public override void ReadStructEnd()
        {
        }

        public override TField ReadFieldBegin()
        {
            TField field = new TField();
            // The Stop marker has no id after it, so none is read.
            field.Type = (TType)ReadByte();
            if (field.Type != TType.Stop)
                field.ID = ReadI16();
            return field;
        }

        public override void ReadFieldEnd()
        {
        }

        public override TMap ReadMapBegin()
        {
            TType keyType = (TType)ReadByte();
            TType valueType = (TType)ReadByte();
            return new TMap(keyType, valueType, ReadSize());
        }

        public override void ReadMapEnd()
        {
        }

        public override TList ReadListBegin()
        {
            TType elementType = (TType)ReadByte();
            return new TList(elementType, ReadSize());
        }

        public override void ReadListEnd()
        {
        }

        public override TSet ReadSetBegin()
        {
            TType elementType = (TType)ReadByte();
            return new TSet(elementType, ReadSize());
        }

        public override void ReadSetEnd()
        {
        }

        public override bool ReadBool()
        {
            return ReadByte() == 1;
        }

        public override sbyte ReadByte()
        {
            trans.ReadAll(buffer, 0, 1);
            return (sbyte)buffer[0];
        }

        public override short ReadI16()
        {
            return (short)ReadBigEndian(2);
        }

        public override int ReadI32()
        {
            return (int)ReadBigEndian(4);
        }

        public override long ReadI64()
        {
            return ReadBigEndian(8);
        }

        public override double ReadDouble()
        {
            return BitConverter.Int64BitsToDouble(ReadI64());
        }

        public override byte[] ReadBinary()
        {
            byte[] buf = new byte[ReadSize()];
            trans.ReadAll(buf, 0, buf.Length);
            return buf;
        }

        private int ReadSize()
        {
            int size = ReadI32();
            // Keeps a corrupt or hostile count from sizing a buffer or driving a loop.
            if (size < 0)
                throw new TProtocolException(TProtocolException.NEGATIVE_SIZE, "Negative size: " + size);
            return size;
        }

        private long ReadBigEndian(int size)
        {
            trans.ReadAll(buffer, 0, size);
            long value = 0;
            // Bytes FF FF FF FE give 4294967294 here, and the cast to int in ReadI32 restores -2.
            for (int i = 0; i < size; i++)
                value = (value << 8) | buffer[i];
            return value;
        }
    }
}
