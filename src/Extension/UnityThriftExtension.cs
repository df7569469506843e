/*
 * Turns the settings' enum values into transports, protocols and servers, with a fallback for each
 * value not named in a check. Addresses are split at their last colon.
 */
using System;

using Thrift.Configuration;
using Thrift.Protocol;
using Thrift.Server;
using Thrift.Transport;

namespace Thrift.Extension
{
	/// <summary>
	/// Maps the settings' types to the runtime's classes. A pipe address is the pipe's name on this
	/// machine; a socket address is host:port.
	/// </summary>
	public static class UnityThriftExtension
	{
		public static TTransport GetClientTransport(TransportType transportType, string address)
		{
			// Every value other than Socket falls back to a named pipe.
			if (transportType == TransportType.Socket)
				return new TSocket(GetHost(address), GetPort(address));
			return new TNamedPipeClientTransport(address);
		}

		public static TServerTransport GetServerTransport(TransportType transportType, string address)
		{
			if (transportType == TransportType.Socket)
				return new TServerSocket(GetPort(address));
			return new TNamedPipeServerTransport(address);
		}

		public static TProtocol GetProtocol(ProtocolType protocolType, TTransport transport)
		{
			// Every value other than JSON falls back to binary.
			if (protocolType == ProtocolType.JSON)
				return new TJSONProtocol(transport);
			return new TBinaryProtocol(transport);
		}

		public static TProtocolFactory GetProtocolFactory(ProtocolType protocolType)
		{
			if (protocolType == ProtocolType.JSON)
				return new TJSONProtocol.Factory();
			return new TBinaryProtocol.Factory();
		}

		public static TServer GetServer(ServerType serverType, TProcessor processor, TServerTransport transport, TProtocolFactory factory)
		{
			// Any value other than Threaded or ThreadPool gets a TSimpleServer.
			switch (serverType)
			{
				case ServerType.Threaded:
					return new TThreadedServer(processor, transport, factory);
				case ServerType.ThreadPool:
					return new TThreadPoolServer(processor, transport, factory);
				default:
					return new TSimpleServer(processor, transport, factory);
			}
		}

		/// <summary>
		/// The host of a host:port address.
		/// </summary>
		internal static string GetHost(string address)
		{
			// "localhost:9090" gives "localhost"; an address with no colon makes Substring throw.
			return address.Substring(0, address.LastIndexOf(':'));
		}

		internal static int GetPort(string address)
		{
			// With no colon, the whole address is parsed as the port.
			return int.Parse(address.Substring(address.LastIndexOf(':') + 1));
		}
	}
}
