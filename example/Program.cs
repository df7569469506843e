using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

using UnityEngine;
using Debug = UnityEngine.Debug;

using Thrift.Configuration;
using Thrift.Unity;
using Thrift.Unity.Multicast;

namespace Example
{
	/// <summary>
	/// Does Unity's part for the library: sets the cluster's settings, runs frames on the main
	/// thread, and quits. "hub" is the central hub and a multicast server; "client" joins it.
	/// </summary>
	public static class Program
	{
		/// <summary>
		/// The client's callback handler: logs each call of the hub and answers null.
		/// </summary>
		public class Callback : ConnectionConfigRequest.Handler
		{
			public override ConnectionConfig GetMulticastConnectionConfig(string mainConnectionAddress, string typeName, bool isClient, int processId, List<string> funcList, string customizedAddress)
			{
				Debug.Log("Client received: " + mainConnectionAddress + " (from process " + processId + ")");
				return null;
			}
		}

		public static int Main(string[] args)
		{
			string mode = args.Length > 0 ? args[0] : "";
			double seconds = args.Length > 1 ? double.Parse(args[1]) : 5;
			if (mode != "hub" && mode != "client")
			{
				Console.Error.WriteLine("usage: Example.exe hub|client [seconds]");
				return 2;
			}

			// The same values in both modes, but IsCentralHub.
			CentralConnectionConfig.config = new CentralHubConfig(mode == "hub", typeof(CentralHubHandler).FullName, "ThriftCentralHub",
				ServerPriority.Normal, ServerType.ThreadPool, TransportType.NamedPipe, ProtocolType.Binary, 3000, 1000);

			Action frame = () => { };
			if (mode == "hub")
			{
				MulticastServer<ConnectionConfigRequest.Client, CentralHubHandler> server =
					UnityThriftMulticast.GetServer<ConnectionConfigRequest.Client, CentralHubHandler>();
				Stopwatch sinceCall = Stopwatch.StartNew();
				frame = () =>
				{
					if (sinceCall.ElapsedMilliseconds < 1000)
						return;
					sinceCall.Restart();
					server.ForEachClient(client =>
					{
						ConnectionConfig answer;
						bool called = client.TryGetMulticastConnectionConfig("Hello from the hub", "EXAMPLE", true,
							UnityThriftBase.GetCurrentProcessId(), new List<string>(), null, out answer);
						Debug.Log("Hub called a client: " + (called ? "answer " + (answer == null ? "null" : answer.ToString()) : "failed"));
					});
				};
			}
			else
			{
				Debug.Log("Central hub valid: " + UnityThriftClient.ValidateCentralHub());
				MulticastClient<ConnectionConfigRequest.Client, Callback> client =
					UnityThriftMulticast.GetClient<ConnectionConfigRequest.Client, Callback>();
				if (client == null)
				{
					Player.Quit();
					return 1;
				}
				Debug.Log("Joined the hub: " + client.Handler.GetType().Name + " serves the hub's calls at the address of its 'Start Listening' line");
			}

			// Unity's frames, on this main thread, until the time is up.
			Stopwatch running = Stopwatch.StartNew();
			while (running.Elapsed.TotalSeconds < seconds)
			{
				Player.RunFrame();
				frame();
				Thread.Yield();
			}
			Player.Quit();
			return 0;
		}
	}
}
