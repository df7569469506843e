using System.Collections.Generic;
using System.Net.Sockets;

using Thrift.Configuration;
using Thrift.Extension;

namespace Thrift.Unity.Multicast
{
	/// <summary>
	/// The central hub's handler, named by CentralHubConfig.CentralHubHandlerType: it gives each
	/// multicast client an address to serve its callbacks at, and hands it on to the multicast
	/// server when that server polls. Its calls all come on the main thread.
	/// </summary>
	public class CentralHubHandler : ConnectionConfigRequest.Handler
	{
		// Kept per server address and service name, oldest first.
		private readonly Dictionary<string, Queue<ConnectionConfig>> waiting = new Dictionary<string, Queue<ConnectionConfig>>();

		public override ConnectionConfig GetMulticastConnectionConfig(string mainConnectionAddress, string typeName, bool isClient, int processId, List<string> funcList, string customizedAddress)
		{
			string key = mainConnectionAddress + "|" + typeName;
			Queue<ConnectionConfig> configs;
			if (isClient)
				return waiting.TryGetValue(key, out configs) && configs.Count > 0 ? configs.Dequeue() : null;

			CentralHubConfig hub = CentralConnectionConfig.config;
			string address = customizedAddress ?? NewAddress(hub, typeName, processId);
			ConnectionConfig config = new ConnectionConfig(address, hub.TransportType, hub.ProtocolType, hub.ServerType, hub.ServerPriority, hub.ServerTimeout, hub.ClientTimeout);
			if (!waiting.TryGetValue(key, out configs))
				waiting[key] = configs = new Queue<ConnectionConfig>();
			configs.Enqueue(config);
			return config;
		}

		/// <summary>
		/// An address that no other process uses: a pipe named after the service and the process,
		/// or a free port on the hub's host.
		/// </summary>
		private static string NewAddress(CentralHubConfig hub, string typeName, int processId)
		{
			if (hub.TransportType != TransportType.Socket)
				return typeName + "_" + processId;
			TcpListener probe = new TcpListener(System.Net.IPAddress.Any, 0);
			probe.Start();
			int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return UnityThriftExtension.GetHost(hub.Address) + ":" + port;
		}
	}
}
