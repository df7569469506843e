using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using UnityEngine;

using Thrift.Extension;
using Thrift.Proxy;
using Thrift.Configuration;

namespace Thrift.Unity
{
	/// <summary>
	/// The settings that UnityThriftServer and UnityThriftClient share, and how they are found for a
	/// service: its name for the address, and CentralConnectionConfig.config for the rest.
	/// </summary>
	public abstract class UnityThriftBase : MonoBehaviour
	{
		/// <summary>
		/// When a game sets it, every object of the library is parented under it.
		/// </summary>
		public static Transform GroupTransform = null;

		[ReadOnly][SerializeField]
		protected string address;
		[ReadOnly][SerializeField]
		protected ServerType serverType;
		[ReadOnly][SerializeField]
		protected TransportType transportType;
		[ReadOnly][SerializeField]
		protected ProtocolType protocolType;
		[ReadOnly][SerializeField]
		protected ServerPriority serverPriority;
		[ReadOnly][SerializeField]
		protected int serverTimeoutInMilliSeconds;
		protected long serverTimeoutInTicks;
		[ReadOnly][SerializeField]
		protected int clientTimeoutInMilliSeconds;
		protected long clientTimeoutInTicks;

		protected abstract object initialize();

		protected abstract void CheckInitialize();

		/// <summary>
		/// The class of the service that t belongs to: a client is nested in it, and a handler
		/// derives from its nested Handler.
		/// </summary>
		private static Type GetServiceType(Type t)
		{
			return typeof(HandlerProxy).IsAssignableFrom(t) ? t.BaseType.DeclaringType : t.DeclaringType;
		}

		public static string GetTypeUpperName(Type t)
		{
			return GetServiceType(t).Name.ToUpper();
		}

		/// <summary>
		/// The service's name, so that a client finds its server with no setting. Over sockets it is
		/// the hub's host, and the hub's port plus 1 plus a hash of the name modulo 1000.
		/// </summary>
		public static string GetAddress(Type t)
		{
			string name = GetTypeUpperName(t);
			if(GetTransportType(t) != TransportType.Socket)
				return name;
			// The same in every process and run, unlike string.GetHashCode.
			int hash = 0;
			foreach(char c in name)
				hash = (hash * 31 + c) % 1000;
			string hub = CentralConnectionConfig.config.Address;
			return UnityThriftExtension.GetHost(hub) + ":" + (UnityThriftExtension.GetPort(hub) + 1 + hash);
		}

		public static ServerPriority GetPriority(Type t)
		{
			return CentralConnectionConfig.config.ServerPriority;
		}

		public static ServerType GetServerType(Type t)
		{
			return CentralConnectionConfig.config.ServerType;
		}

		public static TransportType GetTransportType(Type t)
		{
			return CentralConnectionConfig.config.TransportType;
		}

		public static ProtocolType GetProtocolType(Type t)
		{
			return CentralConnectionConfig.config.ProtocolType;
		}

		public static int GetServerTimeout(Type t)
		{
			return CentralConnectionConfig.config.ServerTimeout;
		}

		public static int GetClientTimeout(Type t)
		{
			return CentralConnectionConfig.config.ClientTimeout;
		}

		/// <summary>
		/// The names of the functions of t's service, as its Iface declares them.
		/// </summary>
		public static List<string> GetFuncList(Type t)
		{
			return GetServiceType(t).GetNestedType("Iface").GetMethods().Select(m => m.Name).ToList();
		}

		public static int GetCurrentProcessId()
		{
			return Process.GetCurrentProcess().Id;
		}
	}
}
