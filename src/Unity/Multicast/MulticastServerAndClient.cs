/*
 * Pairs a service's handler with clients to other processes. MulticastServer asks, in
 * CheckNewConfig, for a new connection config under the handler's address and opens one more
 * client for each config it gets; MulticastClient holds one client and one handler.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;

using UnityEngine;
using Debug = UnityEngine.Debug;

using Thrift;
using Thrift.Unity;
using Thrift.Transport;
using Thrift.Server;
using Thrift.Protocol;
using Thrift.Extension;
using Thrift.Proxy;
using Thrift.Configuration;

namespace Thrift.Unity.Multicast
{
	public class MulticastServer<C,H>  where C: ClientProxy where H : HandlerProxy
	{
		public H Handler { get; protected internal set; }

		protected internal List<C> Clients { get; set; }

		/// <summary>
		/// Calls func on each client in the order they were added; nothing happens before the first
		/// client exists, since Clients stays null until then.
		/// </summary>
		public void ForEachClient(Action<C> func)
		{
			if(Clients != null)
			for(int i = 0; i < Clients.Count; i++)
			{
				func(Clients[i]);
			}
		}

		internal void CheckNewConfig()
		{
			ConnectionConfig conf = UnityThriftMulticast.GetMulticastConfig(UnityThriftBase.GetAddress(typeof(H)),typeof(C),true);
			
			if(conf != null)
			{
				C client = UnityThriftClient.Get<C>(conf.Address,conf.ServerPriority,conf.ServerType,conf.TransportType,conf.ProtocolType,conf.ServerTimeout,conf.ClientTimeout);
				
				Debug.Log("Create Multicast Server side Client: Client[" + typeof(C) + "], Handler[" + typeof(H) + "]");
				
				if(Clients == null)
					Clients = new List<C>();
				Clients.Add (client);
			}
		}

		/// <summary>
		/// Internal constructors: instances are made only within the library.
		/// </summary>
		internal MulticastServer() {}
	}

	public class MulticastClient<C,H>  where C: ClientProxy where H : HandlerProxy
	{
		public H Handler { get; protected internal set;}
		
		public C Client { get; protected internal set;}
		
		internal MulticastClient() { }
	}
}
