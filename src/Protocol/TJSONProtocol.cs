/*
 * Writes and reads Thrift messages as compact JSON text, with no whitespace between tokens in
 * either direction. A message is an array of version 1, name, message type and sequence id,
 * followed by its struct. A struct is an object keyed by field id, and each value is a one-entry
 * object from type name to value. Lists and sets are arrays of element type, count and elements,
 * and a map is an array of key type, value type, count and an object. Writers and readers share
 * one nesting state, kind and count saved on a stack, which chooses each separator and decides
 * whether a number is quoted; a message begin resets it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Thrift.Transport;

namespace Thrift.Protocol
{
    /// <summary>
    /// Thrift's standard JSON protocol, which every Thrift language reads.
    /// </summary>
    public class TJSONProtocol : TProtocol
    {
        /// <summary>
        /// Gives each transport its own protocol, because the nesting state and look-ahead byte
        /// below belong to a single stream.
        /// </summary>
        public class Factory : TProtocolFactory
        {
            public TProtocol GetProtocol(TTransport trans)
            {
                return new TJSONProtocol(trans);
            }
        }

        /// <summary>
        /// Escapes and Unescaped are parallel: the letter at an index in Escapes follows a
        /// backslash for the character at the same index in Unescaped, e.g. index 5 pairs 'n' with
        /// a newline.
        /// </summary>
        private const string Escapes = "\"\\/bfnrt";
        private const string Unescaped = "\"\\/\b\f\n\r\t";

        // Type names, indexed by TType value.
        private static readonly string[] TypeNames =
        {
            null, null, "tf", "i8", "dbl", null, "i16", null, "i32", null, "i64", "str", "rec", "map", "set", "lst"
        };

        // The JSON value being written or read: kind is '\0' at top level, '[' in an array, '{' in an
        // object (keys and values alternate); count is how many values it has begun.
        private char kind;
        private int count;
        /// <summary>
        /// Saved state of the enclosing values, pushed as kind then count so that Pop takes count
        /// first; each open array or object adds two entries.
        /// </summary>
        private readonly Stack<int> outer = new Stack<int>();
        /// <summary>
        /// One-byte read buffer; while hasPeeked is set it holds the look-ahead byte, which the
        /// next ReadRaw returns without reading.
        /// </summary>
        private readonly byte[] one = new byte[1];
        private bool hasPeeked;

        public TJSONProtocol(TTransport trans) : base(trans)
        {
        }

        /// <summary>
        /// Moves to the next value and returns the separator due before it, or 0 for none.
        /// </summary>
        private char NextSeparator()
        {
            // Example: in an object, the key at n = 0 gets nothing, its value at n = 1 gets ':',
            // and the next key at n = 2 gets ','; in an array, every value after the first gets
            // ','; at top level, no value gets a separator.
            int n = count++;
            return n == 0 || kind == '\0' ? '\0' : kind == '[' || n % 2 == 0 ? ',' : ':';
        }

        /// <summary>
        /// True when the current value is an object key, so numbers go in quotes.
        /// </summary>
        private bool EscapeNumbers
        {
            // Checked after NextSeparator has counted the current value, so an odd count means the
            // value took an even slot, which is a key.
            get { return kind == '{' && count % 2 == 1; }
        }

        private void Push(char bracket)
        {
            outer.Push(kind);
            outer.Push(count);
            // A new array or object starts with no values, so its first value gets no separator.
            kind = bracket;
            count = 0;
        }

        private void Pop()
        {
            // Pops in the reverse of Push's order.
            count = outer.Pop();
            kind = (char)outer.Pop();
        }

        /// <summary>
        /// Each message starts at the top level, even after one that failed halfway.
        /// </summary>
        private void Reset()
        {
            outer.Clear();
            kind = '\0';
            count = 0;
            // A byte peeked during a failed message is dropped rather than taken as the first byte
            // of the next message.
            hasPeeked = false;
        }

        private static TProtocolException Invalid(string message)
        {
            return new TProtocolException(TProtocolException.INVALID_DATA, message);
        }

        private static string GetTypeName(TType type)
        {
            // TType is a byte, so the cast is never negative; codes past the table and codes with
            // a null entry give null and are refused, e.g. TType.Void throws.
            string name = (int)type < TypeNames.Length ? TypeNames[(int)type] : null;
            if (name == null)
                throw Invalid("Unrecognized type: " + type);
            return name;
        }

        // Writing

        /// <summary>
        /// Writes a value after its separator; numbers are quoted as object keys.
        /// </summary>
        private void Put(string text, bool number = false)
        {
            // The separator is taken before the quoting test because EscapeNumbers reads the count
            // that NextSeparator has just advanced.
            char sep = NextSeparator();
            if (number && EscapeNumbers)
                text = "\"" + text + "\"";
            // The separator and the text go out as one UTF-8 write.
            trans.Write(Encoding.UTF8.GetBytes(sep == 0 ? text : sep + text));
        }

        private void WriteJSONString(string s)
        {
            var sb = new StringBuilder("\"");
            foreach (char c in s)
            {
                // Only control characters, quote and backslash are escaped; '/' and every other
                // character, non-ASCII included, pass through and are UTF-8 encoded by Put. An
                // index of -1 marks a control character that has no short escape.
                int i = c < 0x20 || c == '"' || c == '\\' ? Unescaped.IndexOf(c) : -2;
                if (i == -2)
                    sb.Append(c);
                else
                    sb.Append(i >= 0 ? "\\" + Escapes[i] : "\\u00" + ((int)c).ToString("x2"));
            }
            // Strings already carry quotes, so Put is not told they are numbers.
            Put(sb.Append('"').ToString());
        }

        private void WriteJSONInteger(long num)
        {
            // Invariant culture gives a plain '-' sign and no group separators, whatever the
            // thread's culture.
            Put(num.ToString(CultureInfo.InvariantCulture), true);
        }

        private void WriteJSONStart(char bracket)
        {
            // The bracket takes the separator due in its parent before the new level is pushed.
            Put(bracket.ToString());
            Push(bracket);
        }

        private void WriteJSONEnd(char bracket)
        {
            // Closing brackets take no separator, so the level is popped without calling
            // NextSeparator; the parent's count already includes this value.
            Pop();
            trans.Write(new[] { (byte)bracket });
        }

        public override void WriteMessageBegin(TMessage message)
        {
            Reset();
            // The message becomes [1,"name",type,seqid, and the struct written next follows as the
            // fifth element.
            WriteJSONStart('[');
            WriteJSONInteger(1);
            // A null name is written as an empty string.
            WriteJSONString(message.Name ?? "");
            WriteJSONInteger((long)message.Type);
            WriteJSONInteger(message.SeqID);
        }

        public override void WriteMessageEnd()
        {
            WriteJSONEnd(']');
        }

        public override void WriteStructBegin(TStruct struc)
        {
            WriteJSONStart('{');
        }

        public override void WriteStructEnd()
        {
            WriteJSONEnd('}');
        }

        public override void WriteFieldBegin(TField field)
        {
            // The id sits in a struct object's key slot, so it is quoted: field 3 of type i32
            // holding 7 is written as "3":{"i32":7}.
            WriteJSONInteger(field.ID);
            WriteJSONStart('{');
            WriteJSONString(GetTypeName(field.Type));
        }

        public override void WriteFieldEnd()
        {
            WriteJSONEnd('}');
        }

        /// <summary>
        /// A struct object just closes after its last field, so no stop marker is written;
        /// ReadFieldBegin detects the closing brace instead.
        /// </summary>
        public override void WriteFieldStop()
        {
        }

        public override void WriteMapBegin(TMap map)
        {
            // Example: a map from two string keys to i32 values is ["str","i32",2,{"a":1,"b":2}];
            // keys take key slots, so an i32 key would be quoted.
            WriteJSONStart('[');
            WriteJSONString(GetTypeName(map.KeyType));
            WriteJSONString(GetTypeName(map.ValueType));
            WriteJSONInteger(map.Count);
            WriteJSONStart('{');
        }

        public override void WriteMapEnd()
        {
            // Closes the inner object and then the outer array, in the reverse of WriteMapBegin.
            WriteJSONEnd('}');
            WriteJSONEnd(']');
        }

        public override void WriteListBegin(TList list)
        {
            // Example: ["i32",3,1,2,3], where the elements follow the count in the same array.
            WriteJSONStart('[');
            WriteJSONString(GetTypeName(list.ElementType));
            WriteJSONInteger(list.Count);
        }

        public override void WriteListEnd()
        {
            WriteJSONEnd(']');
        }

        public override void WriteSetBegin(TSet set)
        {
            // A set uses exactly the list layout.
            WriteListBegin(new TList(set.ElementType, set.Count));
        }

        public override void WriteSetEnd()
        {
            WriteJSONEnd(']');
        }

        public override void WriteBool(bool b)
        {
            // Booleans go out as 1 or 0, not as true or false.
            WriteJSONInteger(b ? 1 : 0);
        }

        public override void WriteByte(sbyte b)
        {
            WriteJSONInteger(b);
        }

        public override void WriteI16(short i16)
        {
            WriteJSONInteger(i16);
        }

        public override void WriteI32(int i32)
        {
            WriteJSONInteger(i32);
        }

        public override void WriteI64(long i64)
        {
            WriteJSONInteger(i64);
        }

        /// <summary>
        /// Writes with round-trip precision ("R" falls short on Mono); NaN and infinities quoted.
        /// </summary>
        public override void WriteDouble(double d)
        {
            if (double.IsNaN(d) || double.IsInfinity(d))
            {
                // These are quoted because JSON has no literal for them; they are not marked as
                // numbers, so a key slot does not quote them a second time.
                Put(double.IsNaN(d) ? "\"NaN\"" : d > 0 ? "\"Infinity\"" : "\"-Infinity\"");
                return;
            }
            string s = d.ToString("R", CultureInfo.InvariantCulture);
            // Round-trip check: if parsing the "R" text does not give back the same value, the 17
            // significant digits of G17 are used instead.
            if (double.Parse(s, CultureInfo.InvariantCulture) != d)
                s = d.ToString("G17", CultureInfo.InvariantCulture);
            Put(s, true);
        }

        public override void WriteBinary(byte[] b)
        {
            // Standard base64 with its '=' padding dropped, e.g. the bytes of "ab" give YWI rather
            // than YWI=.
            WriteJSONString(Convert.ToBase64String(b).TrimEnd('='));
        }

        public override void WriteString(string s)
        {
            WriteJSONString(s);
        }

        // Reading

        /// <summary>
        /// Returns the next byte; with peek set it is kept as look-ahead for the next call.
        /// </summary>
        private byte ReadRaw(bool peek = false)
        {
            // When a byte is already peeked it is returned without a read, and the peek ends
            // unless this call peeks again.
            if (!hasPeeked)
                trans.ReadAll(one, 0, 1);
            hasPeeked = peek;
            return one[0];
        }

        private void ReadSyntaxChar(char expected)
        {
            // Reads exactly one byte; whitespace is not skipped, so the input must match the
            // writer's compact layout.
            char ch = (char)ReadRaw();
            if (ch != expected)
                throw Invalid("Unexpected character: '" + ch + "', expected '" + expected + "'");
        }

        private void ReadSeparator()
        {
            // Advances count exactly as the writer did, which keeps reading in step with the
            // written structure.
            char sep = NextSeparator();
            if (sep != 0)
                ReadSyntaxChar(sep);
        }

        /// <summary>
        /// Reads a JSON string; skipSeparator is set when its separator was already read.
        /// </summary>
        private string ReadJSONString(bool skipSeparator = false)
        {
            if (!skipSeparator)
                ReadSeparator();
            ReadSyntaxChar('"');
            // Bytes are gathered before decoding so that multi-byte UTF-8 characters are decoded
            // whole.
            var raw = new MemoryStream();
            for (byte ch; (ch = ReadRaw()) != '"'; )
            {
                raw.WriteByte(ch);
                // The byte after a backslash is copied without being examined, so an escaped quote
                // does not end the string.
                if (ch == '\\')
                    raw.WriteByte(ReadRaw());
            }
            string s = Encoding.UTF8.GetString(raw.ToArray());
            var sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\')
                {
                    sb.Append(s[i]);
                    continue;
                }
                int k = Escapes.IndexOf(s[++i]);
                ushort unit;
                if (k >= 0)
                    sb.Append(Unescaped[k]);
                else if (s[i] == 'u' && i + 4 < s.Length && ushort.TryParse(s.Substring(i + 1, 4),
                    NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out unit))
                {
                    sb.Append((char)unit);
                    i += 4;
                }
                else
                    throw Invalid("Bad escape in string: \\" + s[i]);
            }
            return sb.ToString();
        }

        private string ReadNumericChars()
        {
            var sb = new StringBuilder();
            // Consumes bytes while the peeked one could belong to a number; the first byte that
            // cannot stays peeked for the next read, e.g. ReadSyntaxChar(','). The result is empty
            // when no such character follows.
            while ("+-.0123456789Ee".IndexOf((char)ReadRaw(true)) >= 0)
                sb.Append((char)ReadRaw());
            return sb.ToString();
        }

        private long ReadJSONInteger()
        {
            ReadSeparator();
            // In a key slot the number is quoted; the separator was just read, so ReadJSONString
            // skips its own.
            string s = EscapeNumbers ? ReadJSONString(true) : ReadNumericChars();
            long value;
            // Only a plain signed integer parses; text such as 1.5 or 1e3 is refused as bad data.
            if (!long.TryParse(s, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out value))
                throw Invalid("Bad numeric data: '" + s + "'");
            return value;
        }

        private void ReadJSONStart(char bracket)
        {
            ReadSeparator();
            ReadSyntaxChar(bracket);
            Push(bracket);
        }

        private void ReadJSONEnd(char bracket)
        {
            ReadSyntaxChar(bracket);
            Pop();
        }

        private TType ReadTypeName()
        {
            string name = ReadJSONString();
            // A name's position in TypeNames is its TType code, e.g. "tf" at index 2 gives Bool; a
            // name read is never null, so null entries never match.
            int i = Array.IndexOf(TypeNames, name);
            if (i < 0)
                throw Invalid("Unrecognized type: " + name);
            return (TType)i;
        }

        private int ReadSize()
        {
            long size = ReadJSONInteger();
            if (size < 0)
                throw new TProtocolException(TProtocolException.NEGATIVE_SIZE, "Negative size: " + size);
            // Values above int.MaxValue are capped, e.g. 3000000000 becomes 2147483647.
            return (int)Math.Min(size, int.MaxValue);
        }

        public override TMessage ReadMessageBegin()
        {
            Reset();
            ReadJSONStart('[');
            // The version must be the integer 1, the value that WriteMessageBegin writes.
            if (ReadJSONInteger() != 1)
                throw new TProtocolException(TProtocolException.BAD_VERSION, "Message contained bad version.");
            // C# evaluates arguments from left to right, so the name, type and sequence id are
            // read in wire order.
            return new TMessage(ReadJSONString(), (TMessageType)ReadJSONInteger(), (int)ReadJSONInteger());
        }

        public override void ReadMessageEnd()
        {
            ReadJSONEnd(']');
        }

        public override TStruct ReadStructBegin()
        {
            ReadJSONStart('{');
            // Struct names are not on the wire, so an empty name is returned.
            return new TStruct("");
        }

        public override void ReadStructEnd()
        {
            ReadJSONEnd('}');
        }

        public override TField ReadFieldBegin()
        {
            // A closing brace where the next field would start means the struct has no more
            // fields. The brace stays peeked for ReadStructEnd, and count is left alone because no
            // value was begun.
            if (ReadRaw(true) == '}')
                return new TField("", TType.Stop, 0);
            // Narrowed to short to match the written id, which arrives as a quoted key.
            short id = (short)ReadJSONInteger();
            ReadJSONStart('{');
            return new TField("", ReadTypeName(), id);
        }

        public override void ReadFieldEnd()
        {
            ReadJSONEnd('}');
        }

        public override TMap ReadMapBegin()
        {
            ReadJSONStart('[');
            // Left-to-right argument order reads the key type, then the value type, then the
            // count, matching WriteMapBegin.
            var map = new TMap(ReadTypeName(), ReadTypeName(), ReadSize());
            ReadJSONStart('{');
            return map;
        }

        public override void ReadMapEnd()
        {
            ReadJSONEnd('}');
            ReadJSONEnd(']');
        }

        public override TList ReadListBegin()
        {
            ReadJSONStart('[');
            return new TList(ReadTypeName(), ReadSize());
        }

        public override void ReadListEnd()
        {
            ReadJSONEnd(']');
        }

        public override TSet ReadSetBegin()
        {
            // A set is read with the list layout.
            TList l = ReadListBegin();
            return new TSet(l.ElementType, l.Count);
        }

        public override void ReadSetEnd()
        {
            ReadJSONEnd(']');
        }

        public override bool ReadBool()
        {
            return ReadJSONInteger() != 0;
        }

        public override sbyte ReadByte()
        {
            // In an unchecked context the cast keeps only the low 8 bits, e.g. 300 reads as 44;
            // ReadI16 and ReadI32 narrow the same way.
            return (sbyte)ReadJSONInteger();
        }

        public override short ReadI16()
        {
            return (short)ReadJSONInteger();
        }

        public override int ReadI32()
        {
            return (int)ReadJSONInteger();
        }

        public override long ReadI64()
        {
            return ReadJSONInteger();
        }

        /// <summary>
        /// Reads a double: bare, or quoted as an object key or as NaN or an infinity.
        /// </summary>
        public override double ReadDouble()
        {
            ReadSeparator();
            bool quoted = ReadRaw(true) == '"';
            string s = quoted ? ReadJSONString(true) : ReadNumericChars();
            if (quoted && (s == "NaN" || s == "Infinity" || s == "-Infinity"))
                return s == "NaN" ? double.NaN : s[0] == '-' ? double.NegativeInfinity : double.PositiveInfinity;
            double value;
            // Quoting must match the slot: quoted in a key slot and bare elsewhere. A quoted
            // number outside a key, or a bare one inside, is refused.
            if (quoted != EscapeNumbers || !double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                throw Invalid("Bad double: '" + s + "'");
            return value;
        }

        public override byte[] ReadBinary()
        {
            string s = ReadJSONString().TrimEnd('=');
            try
            {
                // Padding is restored to a multiple of four, e.g. YWI (3 characters) becomes YWI=;
                // a length of 1 mod 4 still fails and is reported as bad data.
                return Convert.FromBase64String(s.PadRight((s.Length + 3) / 4 * 4, '='));
            }
            catch (FormatException)
            {
                throw Invalid("Bad base64 data");
            }
        }

        public override string ReadString()
        {
            // Overrides the base UTF-8 binary path, so strings travel as JSON strings while binary
            // travels as base64 text.
            return ReadJSONString();
        }
    }
}
