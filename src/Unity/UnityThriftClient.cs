/*
 * Creates and caches one Thrift client per address, each owned by a UnityThriftClient behaviour on
 * its own GameObject, and checks whether those connections are open. Get builds the behaviour. Its
 * initialize creates the transport, protocol, client and proxy, and records both the client and
 * the behaviour in two static maps keyed by address. The Validate methods look the behaviour up
 * there and open its transport. Update then mirrors the transport's open state and, while
 * connected, pings the server by reflection, rebuilding the client when a ping fails.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Collections.Generic;

using UnityEngine;
using Debug = UnityEngine.Debug;

using Thrift.Transport;
using Thrift.Protocol;
using Thrift.Extension;
using Thrift.Proxy;
using Thrift.Configuration;

namespace Thrift.Unity
{
	public class UnityThriftClient : UnityThriftBase
	{
		[ReadOnly][TypeExtends(typeof(ClientProxy))] 
		public SerialType clientType;


		/// <summary>
		/// Both maps share the same address keys: _clients holds the objects handed out by Get, and
		/// _clientBehaviours holds the behaviour owning each one. After OnDestroy an address keeps
		/// a null value in both.
		/// </summary>
		private static Dictionary<string, object> _clients = null;
		private static Dictionary<string, UnityThriftClient> _clientBehaviours = null;

		// Validate connection once without initializing the client
		public static bool ValidateOnce<T>(bool nolog = false) where T : ClientProxy
		{
			return ValidateOnce<T>(GetAddress(typeof(T)),nolog);
		}
		
		// Validate connection once without initializing the client
		internal static bool ValidateOnce<T>(string address,bool nolog = false) where T : ClientProxy
		{
			// When a behaviour exists for the address, its transport is opened and left open.
			// Otherwise a temporary transport of T's declared transport type is opened and closed
			// again, so no client is created or registered. Any failure closes the transport and
			// returns false; nolog only silences the logs.
			Type t = typeof(T);

			// Look up the executing behaviour of this server address
			if(_clientBehaviours != null && _clientBehaviours.ContainsKey(address))
			{
				// A null entry means the behaviour at this address was destroyed, because
				// OnDestroy replaces entries with null instead of removing them.
				if(_clientBehaviours[address] == null)
				{
					Debug.LogError("Validate Connection when the Application is about to Quit!");
					return false;
				}
				UnityThriftClient c = _clientBehaviours[address];

				try
				{
					if(c.transport.IsOpen) // if the transport is indicated open, go ahead and return true
						return true;

					// otherwise, open the transport. Do not close the transport this time so as to keep the serving thread working.
					c.transport.Open();

					if(!nolog)
						Debug.Log("Thrift Client Validated Connection at [" + address + "]");
					return c.transport.IsOpen;
				}
				catch(TTransportException  e)
				{
					CloseTmpConnection(c.transport);
					if(!nolog)
						Debug.LogWarning("Thrift Client Validation Faild at [" + address + "]" );
					return false;
				}
				catch(Exception e)
				{
					CloseTmpConnection(c.transport);
					if(!nolog)
					{
						Debug.LogError("Thrift Client Validation Faild at [" + address + "] with Unexpected Reason!" );
						Debug.LogException(e);
					}
					return false;
				}
			}
			else // If not behaviour found, create a temporary transport for this server for validation
			{
				TTransport _tmpTransport = UnityThriftExtension.GetClientTransport(GetTransportType(t),address);	
				try
				{
					if(_tmpTransport.IsOpen) // if the transport is indicated open, go ahead and return true
						return true;

					// otherwise, open the transport.
					_tmpTransport.Open();

					if(!nolog)
						Debug.Log("Thrift Client Validated Connection at [" + address + "]");
					
					if(!_tmpTransport.IsOpen) // if the transport is indicated close, go ahead and return false
						return false;

					_tmpTransport.Close();
					return true;
				}
				catch(TTransportException  e)
				{

					CloseTmpConnection(_tmpTransport);
					if(!nolog)
						Debug.LogWarning("Thrift Client Validation Faild at [" + address + "]" );
					return false;
				}
				catch(Exception e)
				{
					CloseTmpConnection(_tmpTransport);
					if(!nolog)
					{
						Debug.LogError("Thrift Client Validation Faild at [" + address + "] with Unexpected Reason!" );
						Debug.LogException(e);
					}
					return false;
				}
			}
		}

		// Validate connection for a initialized client
		private static bool Validate(Type t, string address, bool nolog)
		{
			// Look up the executing behaviour of this server address
			if(_clientBehaviours != null && _clientBehaviours.ContainsKey(address))
			{
				if(_clientBehaviours[address] == null)
				{
					Debug.LogError("Validate Connection when the Application is about to Quit!");
					return false;
				}
				UnityThriftClient c = _clientBehaviours[address];

				try
				{
					if(c.transport.IsOpen) // if the transport is indicated open, go ahead and return true
						return true;

					// otherwise, open the transport. Do not close the transport this time so as to keep the serving thread working.
					c.transport.Open();

					if(!nolog)
					{
						c.alreadyValidateFailed = false;
						Debug.Log("Thrift Client Validated Connection at [" + address + "]");
					}
					return c.transport.IsOpen;
				}
				catch(TTransportException  e)
				{
					CloseTmpConnection(c.transport);
					// alreadyValidateFailed limits this error to one log per run of failures, so
					// polling a dead server does not repeat it; only a successful validation with
					// logging on clears it.
					if(!nolog && !c.alreadyValidateFailed)
					{
						c.alreadyValidateFailed = true;
						Debug.LogError("Thrift Client Validation Faild at [" + address + "]" );
					}
					return false;
				}
				catch(Exception e)
				{
					CloseTmpConnection(c.transport);
					if(!nolog)
					{
						Debug.LogError("Thrift Client Validation Faild at [" + address + "] with Unexpected Reason!" );
						Debug.LogException(e);
					}
					return false;
				}
			}
			else
			{
				// Reached only for an address Get never created; the public Validate overloads
				// avoid it by calling Get first.
				if(!nolog)
					Debug.LogError("Client Type " + t.Name + " does not initialized correctly!" );
				return false;
			}
		}

		// Validate connection for a initialized client
		public static bool Validate<T>(bool nolog = false)where T : ClientProxy
		{
			return Validate<T>(GetAddress(typeof(T)),nolog);
		}

		// Validate connection for a initialized client
		internal static bool Validate<T>(string address,bool nolog = false)where T : ClientProxy
		{
			// Get creates the client if needed, so the check below finds a behaviour; for a
			// destroyed address Get returns null, and the check reports the quit case.
			Get<T>(address);
			return Validate(typeof(T),address,nolog);
		}

		/// <summary>
		/// Closes only a transport that reports open, and logs instead of throwing, so it can run
		/// inside catch blocks and OnDestroy without raising a second exception.
		/// </summary>
		private static void CloseTmpConnection(TTransport _tmpTransport)
		{
			try
			{
				if(!_tmpTransport.IsOpen)
					return;
				_tmpTransport.Close();
			}
			catch(Exception e)
			{
				Debug.LogException(e);
			}
		}

		public static T Get<T>() where T : ClientProxy
		{
			return Get<T>(GetAddress(typeof(T)));
		}

		internal static T Get<T>(string customizedAddress) where T : ClientProxy
		{
			Type t = typeof(T);

			ServerPriority priority = GetPriority(t);
			ServerType serverType = GetServerType(t);
			TransportType transportType = GetTransportType(t);
			ProtocolType protocolType = GetProtocolType(t);
			int serverTimeout = GetServerTimeout(t);
			int clientTimeout = GetClientTimeout(t);
			
			return Get<T>(customizedAddress,priority,serverType,transportType,protocolType,serverTimeout,clientTimeout);
		}

		internal static T Get<T>(string address, ServerPriority priority, ServerType serverType, TransportType transportType, ProtocolType protocolType, int serverTimeout, int clientTimeout) where T : ClientProxy
		{
			// A cached entry is returned for any T, so a different client type at an occupied
			// address yields null from the as-cast. A null entry left by OnDestroy also returns
			// null rather than building a new client.
			if(_clients != null && _clients.ContainsKey(address))
				return _clients[address] as T;
			
			GameObject clientObj = new GameObject("Thrift Client " + address);
			if(GroupTransform != null)
				clientObj.transform.SetParent(GroupTransform);
			else
				DontDestroyOnLoad(clientObj);
			
			UnityThriftClient behaviour = clientObj.AddComponent<UnityThriftClient>();
			behaviour.address = address;
			behaviour.clientType = typeof(T);
			behaviour.serverType = serverType;
			behaviour.transportType = transportType;
			behaviour.protocolType = protocolType;
			behaviour.serverPriority = priority;
			
			behaviour.serverTimeoutInMilliSeconds = serverTimeout;
			// Milliseconds become Stopwatch ticks in long arithmetic, multiplying before dividing:
			// 5000 ms at a frequency of 10,000,000 gives 50,000,000 ticks.
			behaviour.serverTimeoutInTicks = serverTimeout * Stopwatch.Frequency / 1000;
			behaviour.clientTimeoutInMilliSeconds = clientTimeout;
			behaviour.clientTimeoutInTicks = clientTimeout * Stopwatch.Frequency / 1000;

			return behaviour.initialize() as T;
		}

		internal static ConnectionConfigRequest.Client GetDefaultClient()
		{
			ConnectionConfigRequest.Client hub = Get<ConnectionConfigRequest.Client>(CentralConnectionConfig.config.Address,
			                                                             CentralConnectionConfig.config.ServerPriority,
			                                                             CentralConnectionConfig.config.ServerType,
			                                                             CentralConnectionConfig.config.TransportType,
			                                                             CentralConnectionConfig.config.ProtocolType,
			                                                             CentralConnectionConfig.config.ServerTimeout,
			                                                             CentralConnectionConfig.config.ClientTimeout);
			// Validation runs silently here. A failure surfaces as a NotOpen TTransportException,
			// which GetMulticastConfig logs and ValidateCentralHub turns into false.
			bool success = Validate(typeof(ConnectionConfigRequest.Client),CentralConnectionConfig.config.Address,true);

			if(success)
				return hub;
			else
				throw new TTransportException(TTransportException.ExceptionType.NotOpen, "Central Hub is not open!");

		}

		public static bool ValidateCentralHub()
		{
			try
			{
				return GetDefaultClient() != null;
			}
			catch
			{
				return false;
			}
		}

		// Validate whether the function if supported by the server
		public static bool ValidateFunction<T>(string function_name, bool createClientIfNecessary = false) where T : ClientProxy
		{
			// This overload defaults to not creating the client, so it returns false for a client
			// type that was never requested.
			return ValidateFunction<T>(GetAddress(typeof(T)), function_name, createClientIfNecessary);
		}

		internal static bool ValidateFunction<T>(string address,string function_name, bool createDefaultClientIfNecessary = true) where T : ClientProxy
		{
			// The client is created at the address checked below.
			if(createDefaultClientIfNecessary)
				Get<T>(address);

			// The answer comes from the remote function list of the behaviour at the address. With
			// no behaviour, or before that list reports Initialized, the function counts as
			// unsupported.
			if(_clientBehaviours != null && _clientBehaviours.ContainsKey(address))
			{
				ClientProxyFuncList list = _clientBehaviours[address].remote_function_list;
				if(list != null && list.Initialized) 
					return list.Contains(function_name);
			}
			return false;
		}

		protected override void CheckInitialize()
		{
			// Covers a behaviour that did not come through Get and whose initialize has not run;
			// it uses the address and types already set on the component.
			if(!initialized)
			{
				DontDestroyOnLoad(this.gameObject);
				initialize();
			}
		}

		
		void Update()
		{
			CheckInitialize();

			// isConnected only follows the transport; nothing here opens it, so heartbeats start
			// once something such as Validate has opened the connection.
			if(initialized)
				_isConnected = transport.IsOpen;

			CheckHeartBeat();
		}

		MethodInfo _heartbeatMethod = null;
		
		/// <summary>
		/// Looked up on each access while still null; it stays null, which disables heartbeats, if
		/// the client type has no non-public instance method named validate_ping.
		/// </summary>
		MethodInfo heartbeatMethod
		{
			get
			{
				if(_heartbeatMethod == null && currentClient != null)
					_heartbeatMethod = currentClient.GetType().GetMethod("validate_ping",BindingFlags.NonPublic | BindingFlags.Instance);

				return _heartbeatMethod;
			}
		}
		
		[ReadOnly][SerializeField]
		private long lastHeartbeatTime = -1;
		private object[] _emptyArgs = new object[]{};
		
		void CheckHeartBeat()
		{
			// A ping is due when the last successful one is older than the client timeout: with
			// clientTimeoutInTicks 50,000 and a timestamp of 1,000,000, any lastHeartbeatTime
			// below 950,000 triggers it.
			if(initialized && isConnected && currentClient != null &&
			   lastHeartbeatTime < Stopwatch.GetTimestamp() - clientTimeoutInTicks && heartbeatMethod != null)
			{
				try
				{
					heartbeatMethod.Invoke(currentClient,_emptyArgs);
					lastHeartbeatTime = Stopwatch.GetTimestamp();
				}
				catch(TargetInvocationException e)
				{
					// Reflection wraps the ping's exception, and the ping may wrap another inside
					// it, so the log digs one or two levels down for the transport error type or
					// message.
					if(e.InnerException is TargetInvocationException)
					{
						if(e.InnerException.InnerException is TTransportException)
							Debug.LogError("Heart Beat Failed at [" + address + "] with TTransportException:" + ((TTransportException)e.InnerException.InnerException).Type.ToString());
						else
							Debug.LogError("Heart Beat Failed at [" + address + "] with error: " + e.InnerException.InnerException.Message);
					}
					else
						Debug.LogError("Heart Beat Failed at [" + address + "] with error: " + e.InnerException.Message);

					_isConnected = false;

					CloseTmpConnection(this.transport);
					lastHeartbeatTime = -1;
					// The failed client is replaced with a fresh transport, protocol, function
					// list and proxy, and the cached entry is swapped so later Get calls return
					// the new client. The new transport stays closed until something opens it.
					currentClient = new_client();

					// update client
					if(_clients != null && _clients.ContainsKey(address))
						_clients[address] = currentClient;
					else
						throw new InvalidOperationException("Heart Beat Failed in a non exist Client at [" + address + "]");


				}
			}
		}

		[ReadOnly][SerializeField]
		bool _isConnected = false;
		public bool isConnected
		{
			get { return _isConnected; }
		}

		private object currentClient = null;

		private TTransport transport = null;
		private TProtocol protocol = null;
		[ReadOnly][SerializeField]
		private ClientProxyFuncList remote_function_list = null;
		private ThriftClientProxy proxy = null;

		/// <summary>
		/// Overwrites transport, protocol, remote_function_list and proxy on this behaviour, so
		/// Validate and ValidateFunction see the latest client's objects. The client type needs a
		/// constructor taking the protocol.
		/// </summary>
		private object new_client()
		{
			transport  = UnityThriftExtension.GetClientTransport(transportType,address);
			protocol = UnityThriftExtension.GetProtocol(protocolType,transport);


			remote_function_list = new ClientProxyFuncList();

			// create remote client instance, by calling new()
			ClientProxy client = Activator.CreateInstance(clientType.Type,new object[] {protocol}) as ClientProxy;

			
			proxy = new ThriftClientProxy(client,protocol,this.address,this.remote_function_list);
			client.SetProxy(proxy);
			
			return client;
		}

		protected override object initialize()
		{
			currentClient = new_client();

			if(_clients == null)
				_clients = new Dictionary<string, object>();

			// Get checks _clients before creating a behaviour, so these throws only fire for a
			// behaviour initialized through CheckInitialize at an address already in use.
			if(_clients.ContainsKey(address))
				throw new System.InvalidOperationException("Client Already Exists!");

			_clients.Add(address,currentClient);
			
			// Record the executing behaviour of this server address
			if(_clientBehaviours == null)
				_clientBehaviours = new Dictionary<string, UnityThriftClient>();
			if(_clientBehaviours.ContainsKey(address))
				throw new System.InvalidOperationException("Client Already Exists!");
			
			_clientBehaviours.Add(this.address,this);
			
			
			initialized = true;
			return currentClient;
		}
		
		private void OnDestroy()
		{
			Type t = this.clientType.Type;
			// The connection goes with its owner.
			if(transport != null)
				CloseTmpConnection(transport);
			// Entries are set to null instead of removed, so the address stays known. Later Get
			// calls return null, and the Validate methods report the quit case instead of creating
			// a new client.
			if(_clients != null && _clients.ContainsKey(address))
			{
				_clients.Remove(address);
				_clients.Add(address,null);
			}
			else
				Debug.LogError("Client Type " + t.Name + " does not initialized correctly!" );

			// Record the executing behaviour of this server address
			if(_clientBehaviours != null && _clientBehaviours.ContainsKey(address))
			{
				_clientBehaviours.Remove(address);
				_clientBehaviours.Add(this.address,null);
			}
			else
				Debug.LogError("Client Type " + t.Name + " does not initialized correctly!" );
		}
		
		private bool initialized = false;
		private bool alreadyValidateFailed = false;
	}
}
