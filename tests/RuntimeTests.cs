/*
 * Tests the Thrift runtime beneath the library with no player loop or main thread. The three areas
 * are serializing ConnectionConfig in binary and JSON, reading a record that carries fields the
 * reader does not know, and running every server kind over both transports. Servers are built
 * directly with UnityThriftExtension and served on a thread of their own, and the client is given
 * a ThriftClientProxy by hand.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Thrift.Configuration;
using Thrift.Extension;
using Thrift.Protocol;
using Thrift.Proxy;
using Thrift.Server;
using Thrift.Transport;
using Xunit;

namespace Thrift.Unity.Tests
{
    /// <summary>
    /// The Thrift runtime that the jobs rest on: wire formats, reading records, servers.
    /// </summary>
    public class RuntimeTests
    {
        /// <summary>
        /// The ConnectionConfig used as the expected value in the round trip and nested inside
        /// Wider; its last field is -1, to cover a negative i32.
        /// </summary>
        private static readonly ConnectionConfig Sample =
            new ConnectionConfig("a", TransportType.Socket, ProtocolType.JSON, ServerType.ThreadPool, ServerPriority.Low, 300, -1);

        [Fact]
        public void StructsRoundTripInThriftsBinaryAndJsonFormats()
        {
            byte[] binary = TMemoryBuffer.Serialize<TBinaryProtocol>(Sample);
            // The bytes are compared as hex, with the dashes from BitConverter removed.
            Assert.Equal("0B0001000000016108000200000001080003000000010800040000000208000500000001080006000001" + "2C080007FFFFFFFF00",
                BitConverter.ToString(binary).Replace("-", ""));
            byte[] json = TMemoryBuffer.Serialize<TJSONProtocol>(Sample);
            // JSON keys each field by its number and tags each value with its type; the enums are
            // written as plain i32 values.
            Assert.Equal("{\"1\":{\"str\":\"a\"},\"2\":{\"i32\":1},\"3\":{\"i32\":1},\"4\":{\"i32\":2},\"5\":{\"i32\":1},\"6\":{\"i32\":300},\"7\":{\"i32\":-1}}",
                Encoding.UTF8.GetString(json));

            // Each round trip compares the text form of what was read with the text form of
            // Sample.
            Assert.Equal(Sample.ToString(), TMemoryBuffer.DeSerialize<TBinaryProtocol>(binary, typeof(ConnectionConfig)).ToString());
            Assert.Equal(Sample.ToString(), TMemoryBuffer.DeSerialize<TJSONProtocol>(json, typeof(ConnectionConfig)).ToString());
        }

        /// <summary>
        /// Field 9, which ConnectionConfig does not know, holds every type; then only the address.
        /// </summary>
        private class Wider : TAbstractBase
        {
            public void Write(TProtocol prot)
            {
                prot.WriteStructBegin(new TStruct("Wider"));
                prot.WriteFieldBegin(new TField("unknown", TType.Struct, 9));
                prot.WriteStructBegin(new TStruct("Every"));
                Field(prot, TType.Bool, () => prot.WriteBool(true));
                Field(prot, TType.Byte, () => prot.WriteByte(-1));
                Field(prot, TType.I16, () => prot.WriteI16(-2));
                Field(prot, TType.I64, () => prot.WriteI64(long.MinValue));
                Field(prot, TType.Double, () => prot.WriteDouble(double.NaN));
                Field(prot, TType.String, () => prot.WriteBinary(new byte[] { 0, 255 }));
                Field(prot, TType.Map, () => { prot.WriteMapBegin(new TMap(TType.String, TType.I32, 1)); prot.WriteString("k"); prot.WriteI32(1); prot.WriteMapEnd(); });
                Field(prot, TType.Set, () => { prot.WriteSetBegin(new TSet(TType.Double, 1)); prot.WriteDouble(0.5); prot.WriteSetEnd(); });
                Field(prot, TType.List, () => { prot.WriteListBegin(new TList(TType.Struct, 1)); Sample.Write(prot); prot.WriteListEnd(); });
                prot.WriteFieldStop();
                prot.WriteStructEnd();
                prot.WriteFieldEnd();
                // Field 1 comes after the unknown struct, so reading it back shows the reader
                // resumed correctly after the skip.
                Field(prot, TType.String, () => prot.WriteString("known"), 1);
                prot.WriteFieldStop();
                prot.WriteStructEnd();
            }

            /// <summary>
            /// With no id given, the field id is 10 plus the type's numeric code, so Bool, whose
            /// code is 2, gets id 12, and each type gets its own id above 9.
            /// </summary>
            private static void Field(TProtocol prot, TType type, Action value, short id = 0)
            {
                prot.WriteFieldBegin(new TField("f", type, id == 0 ? (short)(10 + (int)type) : id));
                value();
                prot.WriteFieldEnd();
            }
        }

        [Theory]
        [InlineData(typeof(TBinaryProtocol))]
        [InlineData(typeof(TJSONProtocol))]
        public void ReadSkipsUnknownFieldsOfEveryTypeAndRefusesAMissingRequiredOne(Type protocol)
        {
            // Serialize is generic, so it is bound to the protocol under test by reflection.
            byte[] bytes = (byte[])typeof(TMemoryBuffer).GetMethod("Serialize").MakeGenericMethod(protocol).Invoke(null, new object[] { new Wider() });
            TProtocol prot = (TProtocol)Activator.CreateInstance(protocol, new TMemoryBuffer(bytes));
            ConnectionConfig read = new ConnectionConfig();

            // Read skips all of field 9, takes the address from field 1, then throws because the
            // required TransportType never came. Address stays set from before the throw.
            TProtocolException refused = Assert.Throws<TProtocolException>(() => read.Read(prot));
            Assert.Equal(TProtocolException.INVALID_DATA, refused.Type);
            Assert.Equal("required field TransportType not set", refused.Message);
            Assert.Equal("known", read.Address);
        }

        /// <summary>
        /// Implements Iface directly, with no handler proxy; the address in its answer echoes
        /// typeName.
        /// </summary>
        private class PlainHub : ConnectionConfigRequest.Iface
        {
            public ConnectionConfig GetMulticastConnectionConfig(string mainConnectionAddress, string typeName, bool isClient, int processId, List<string> funcList, string customizedAddress)
            {
                return new ConnectionConfig(typeName, TransportType.NamedPipe, ProtocolType.Binary, ServerType.Simple, ServerPriority.Normal, 1, 1);
            }

            public void validate_ping()
            {
            }

            public List<string> validate_function_list()
            {
                return new List<string> { "GetMulticastConnectionConfig" };
            }
        }

        [Theory]
        [InlineData(TransportType.NamedPipe, ServerType.Simple, ProtocolType.Binary)]
        [InlineData(TransportType.NamedPipe, ServerType.Threaded, ProtocolType.JSON)]
        [InlineData(TransportType.NamedPipe, ServerType.ThreadPool, ProtocolType.Binary)]
        [InlineData(TransportType.Socket, ServerType.Simple, ProtocolType.JSON)]
        [InlineData(TransportType.Socket, ServerType.Threaded, ProtocolType.Binary)]
        [InlineData(TransportType.Socket, ServerType.ThreadPool, ProtocolType.JSON)]
        public void CallsReachEachServerKindOverEachTransportUntilStop(TransportType transport, ServerType kind, ProtocolType protocol)
        {
            string address = "RUNTIME";
            // For sockets, a free port is found by binding port 0 and stopping the listener at
            // once; that port then becomes the server's address.
            if (transport == TransportType.Socket)
            {
                System.Net.Sockets.TcpListener probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Any, 0);
                probe.Start();
                address = "localhost:" + ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            TServer server = UnityThriftExtension.GetServer(kind, new ConnectionConfigRequest.Processor(new PlainHub()),
                UnityThriftExtension.GetServerTransport(transport, address), UnityThriftExtension.GetProtocolFactory(protocol));
            Thread serving = new Thread(server.Serve);
            serving.Start();
            TProtocol prot = UnityThriftExtension.GetProtocol(protocol, UnityThriftExtension.GetClientTransport(transport, address));
            ConnectionConfigRequest.Client client = new ConnectionConfigRequest.Client(prot);
            // The proxy is attached by hand, since no Get builds this client.
            client.SetProxy(new ThriftClientProxy(client, prot, address, new ClientProxyFuncList()));

            ConnectionConfig answer;
            Assert.True(client.TryGetMulticastConnectionConfig("main", "TYPE", false, 1, new List<string>(), null, out answer));
            Assert.Equal("TYPE", answer.Address);

            // After Stop, the serving thread must return within 3 s, and the next call returns
            // false rather than throwing.
            server.Stop();
            Assert.True(serving.Join(3000));
            Assert.False(client.TryGetMulticastConnectionConfig("main", "TYPE", false, 1, null, null, out answer));
        }
    }
}
