/*
 * Hosts one Thrift handler per address, each served on its own thread by a UnityThriftServer
 * behaviour on a GameObject. Get creates the behaviour. Its initialize builds a TimerHandler over
 * a shared timer list, creates the handler and registers it in the static address map, then
 * derives the generated Processor type, builds the server with the timer handler attached and
 * starts the serving thread. The timer handler tracks each connection's last activity and ends
 * connections idle longer than the server timeout. OnDestroy unregisters the handler, stops the
 * server and aborts its thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;

using UnityEngine;
using Debug = UnityEngine.Debug;

using Thrift.Transport;
using Thrift.Server;
using Thrift.Protocol;
using Thrift.Extension;
using Thrift.Proxy;
using Thrift.Configuration;

namespace Thrift.Unity
{
	public class UnityThriftServer : UnityThriftBase
	{
		[ReadOnly][TypeExtends(typeof(HandlerProxy))] 
		public SerialType handlerType;
		
		
		/// <summary>
		/// There is one timer per open connection. lastHeartBeatTime is refreshed on every
		/// processed request, and additionalContext keeps the wrapped handler's own context so it
		/// can be passed back to that handler.
		/// </summary>
		[Serializable]
		private class ServerTimer{
			public long lastHeartBeatTime;
			public object additionalContext;
			public ServerTimer(long _lastHeartBeatTime,object additional = null){lastHeartBeatTime = _lastHeartBeatTime;additionalContext = additional;}
		}
		
		/// <summary>
		/// This is the same list object given to TimerHandler, so it holds the live connection
		/// timers; server threads change it under its lock.
		/// </summary>
		[ReadOnly][SerializeField]
		private List<ServerTimer> serverTimers = null;
		
		/// <summary>
		/// Handlers are keyed by address. Unlike the client maps, OnDestroy removes entries
		/// outright, so a later Get at that address builds a new server.
		/// </summary>
		private static Dictionary<string, object> _handlers = null;
		
		/// <summary>
		/// Wraps an optional user event handler and adds idle-timeout tracking for each connection.
		/// The callbacks run on server threads, and timerList is locked where they add or remove.
		/// </summary>
		private class TimerHandler : TServerEventHandler
		{
			private readonly TServerEventHandler additionalEventHandler;
			private List<ServerTimer> timerList;
			private long timeoutInTicks;
			private string typename;
			
			public TimerHandler(string _typename,long _timeoutTicks,List<ServerTimer> _timers, TServerEventHandler additional = null)
			{
				typename = _typename;
				timeoutInTicks = _timeoutTicks;
				timerList = _timers;
				additionalEventHandler = additional;
			}
			
			public void preServe()
			{
				if(additionalEventHandler != null)
					additionalEventHandler.preServe();
			}
			
			public object createContext(TProtocol input, TProtocol output)
			{
				// The returned ServerTimer becomes the context given to the other callbacks. That
				// is why each callback casts it back and forwards only additionalContext to the
				// wrapped handler.
				object additional = null;
				if(additionalEventHandler != null)
					additional = additionalEventHandler.createContext(input,output);
				ServerTimer timer = new ServerTimer(Stopwatch.GetTimestamp(),additional);
				lock(timerList)
					timerList.Add(timer);
				
				return timer;
			}
			
			public void deleteContext(object serverContext, TProtocol input, TProtocol output)
			{
				ServerTimer timer = (ServerTimer)serverContext;
				
				if(additionalEventHandler != null)
					additionalEventHandler.deleteContext(timer.additionalContext,input,output);
				lock(timerList)
					timerList.Remove(timer);
			}
			
			public void routineContext(object serverContext)
			{
				ServerTimer timer = (ServerTimer)serverContext;

				if(additionalEventHandler != null)
					additionalEventHandler.routineContext(timer.additionalContext);
				
				// A connection is dropped when no request was processed within the timeout: with
				// timeoutInTicks 50,000 and a timestamp of 1,000,000, a lastHeartBeatTime below
				// 950,000 throws an Interrupted transport error out of this callback.
				if(timer.lastHeartBeatTime < Stopwatch.GetTimestamp() - timeoutInTicks)
				{
					UnityEngine.Debug.Log(typename + " Cancel Connection with Inactive Client!");
					throw new TTransportException(TTransportException.ExceptionType.Interrupted,"Server Timeout");
				}
			}
			
			public void processContext(object serverContext, TTransport transport)
			{
				ServerTimer timer = (ServerTimer)serverContext;
				if(additionalEventHandler != null)
					additionalEventHandler.processContext(timer.additionalContext,transport);
				timer.lastHeartBeatTime = Stopwatch.GetTimestamp();
			}	
		}

		/// <summary>
		/// Untyped twin of the generic factory, for callers that only have a Type, such as the hub
		/// handler named in the central configuration; it attaches no extra event handler. An
		/// address already in the map returns its handler whatever t is.
		/// </summary>
		internal static object Get(Type t, string address, ServerPriority priority, ServerType serverType, TransportType transportType, ProtocolType protocolType, int serverTimeout, int clientTimeout)
		{
			if(_handlers != null && _handlers.ContainsKey(address))
				return _handlers[address];
			
			GameObject serverObj = new GameObject("Thrift Server " + address);
			if(GroupTransform != null)
				serverObj.transform.SetParent(GroupTransform);
			else
				DontDestroyOnLoad(serverObj);
			
			UnityThriftServer behaviour = serverObj.AddComponent<UnityThriftServer>();
			behaviour.address = address;
			behaviour.handlerType = t;
			behaviour.serverType = serverType;
			behaviour.transportType = transportType;
			behaviour.protocolType = protocolType;
			behaviour.serverPriority = priority;
			
			behaviour.serverTimeoutInMilliSeconds = serverTimeout;
			// Same millisecond-to-tick conversion as the client; serverTimeoutInTicks becomes the
			// TimerHandler idle limit.
			behaviour.serverTimeoutInTicks = serverTimeout * Stopwatch.Frequency / 1000;
			behaviour.clientTimeoutInMilliSeconds = clientTimeout;
			behaviour.clientTimeoutInTicks = clientTimeout * Stopwatch.Frequency / 1000;
			
			return behaviour.initialize();
		}
		
		public static T Get<T>() where T : HandlerProxy
		{
			return Get<T>(GetAddress(typeof(T)));
		}
		
		/// <summary>
		/// Uses the given priority in place of the one T declares; the priority has no effect if a
		/// handler already exists at the address.
		/// </summary>
		public static T Get<T>(ServerPriority customizedPriority) where T : HandlerProxy
		{
			Type t = typeof(T);
			
			string customizedAddress = GetAddress(t);
			ServerType serverType = GetServerType(t);
			TransportType transportType = GetTransportType(t);
			ProtocolType protocolType = GetProtocolType(t);
			int serverTimeout = GetServerTimeout(t);
			int clientTimeout = GetClientTimeout(t);
			
			return Get<T>(customizedAddress, customizedPriority, serverType,transportType,protocolType,serverTimeout,clientTimeout);
		}
		
		internal static T Get<T>(string customizedAddress) where T : HandlerProxy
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
		
		private static T Get<T>(string address, ServerPriority priority, ServerType serverType, TransportType transportType, ProtocolType protocolType, int serverTimeout, int clientTimeout, TServerEventHandler additionalHandler = null) where T : HandlerProxy
		{
			if(_handlers != null && _handlers.ContainsKey(address))
				return _handlers[address] as T;
			
			GameObject serverObj = new GameObject("Thrift Server " + address);
			if(GroupTransform != null)
				serverObj.transform.SetParent(GroupTransform);
			else
				DontDestroyOnLoad(serverObj);
			
			UnityThriftServer behaviour = serverObj.AddComponent<UnityThriftServer>();
			behaviour.address = address;
			behaviour.handlerType = typeof(T);
			behaviour.serverType = serverType;
			behaviour.transportType = transportType;
			behaviour.protocolType = protocolType;
			behaviour.serverPriority = priority;
			
			behaviour.serverTimeoutInMilliSeconds = serverTimeout;
			behaviour.serverTimeoutInTicks = serverTimeout * Stopwatch.Frequency / 1000;
			behaviour.clientTimeoutInMilliSeconds = clientTimeout;
			behaviour.clientTimeoutInTicks = clientTimeout * Stopwatch.Frequency / 1000;

			// Must be set before initialize, which wraps it in the TimerHandler.
			behaviour.additionalHandler = additionalHandler;

			return behaviour.initialize() as T;
		}
		
		internal static object GetDefaultServer()
		{			
			// The hub handler type comes from its configured name, so that name must resolve
			// through Type.GetType.
			return Get(Type.GetType(CentralConnectionConfig.config.CentralHubHandlerType),
			                                               CentralConnectionConfig.config.Address,
			                                               CentralConnectionConfig.config.ServerPriority,
			                                               CentralConnectionConfig.config.ServerType,
			                                               CentralConnectionConfig.config.TransportType,
			                                               CentralConnectionConfig.config.ProtocolType,
			                                               CentralConnectionConfig.config.ServerTimeout,
			                                               CentralConnectionConfig.config.ClientTimeout);
		}
		
		protected override void CheckInitialize()
		{
			// Covers a behaviour whose initialize never ran; _isOpen is set only after the serving
			// thread has started.
			if(!_isOpen)
			{
				DontDestroyOnLoad(this.gameObject);
				initialize();
			}
		}
		
		
		void Update()
		{
			CheckInitialize();
		}

		[ReadOnly][SerializeField]
		bool _isOpen = false;
		public bool isOpen
		{
			get{return _isOpen;}
		}
		
		private TServerEventHandler additionalHandler = null;
		private HandlerProxy currentHandler = null;
		private ThriftHandlerProxy currentHandlerProxy = null;
		
		private TServer server = null;
		private Thread serverThread = null;
		private TimerHandler timerHandler = null;

		/// <summary>
		/// The processor type is derived from the handler's base type name. For a base type
		/// Ns.Svc+Iface in assembly Asm, splitting on '+' gives Ns.Svc, and the second split keeps
		/// only the assembly name after the first comma, so the result is Ns.Svc+Processor, Asm.
		/// The base type must be nested, or indexing hsplit[1] throws.
		/// </summary>
		private void new_server()
		{
			// Get Processor Type from Handler Type
			string[] hsplit = handlerType.Type.BaseType.AssemblyQualifiedName.Split(new char[]{'+'});
			string htypename = hsplit[0];
			
			string[] hsplit2 = hsplit[1].Split(new char[]{','});
			string htailing = hsplit2[1];
			
			string processorTypeName = htypename + "+Processor," + htailing;
			
			TServerTransport transport = UnityThriftExtension.GetServerTransport(transportType,address);
			
			TProcessor processor =  Activator.CreateInstance(Type.GetType(processorTypeName),new object[] {currentHandler}) as TProcessor;
			
			TProtocolFactory factory = UnityThriftExtension.GetProtocolFactory(protocolType);
			
			server = UnityThriftExtension.GetServer(serverType,processor,transport,factory);
			
			// The event handler is attached before the thread starts serving, so connections are
			// timed from the start.
			server.setEventHandler(timerHandler);
			serverThread = new Thread(new ThreadStart(this.Serve));
			serverThread.Start();
			
			_isOpen = true;

			
		}
		
		/// <summary>
		/// Derives the matching Client type the same way new_server derives Processor, and passes
		/// it to ThriftHandlerProxy with this server's priority. The handler is then registered
		/// under the address, and an address already present throws InvalidOperationException.
		/// </summary>
		private void new_handler()
		{
			// Get Client Type from Handler Type
			string[] hsplit = handlerType.Type.BaseType.AssemblyQualifiedName.Split(new char[]{'+'});
			string htypename = hsplit[0];
			
			string[] hsplit2 = hsplit[1].Split(new char[]{','});
			string htailing = hsplit2[1];
			
			string clientTypeName = htypename + "+Client," + htailing;
			
			// create handler instance, by calling new()
			currentHandler = Activator.CreateInstance(handlerType.Type) as HandlerProxy;
			
			currentHandlerProxy = new ThriftHandlerProxy(currentHandler,Type.GetType(clientTypeName),serverPriority);
			
			currentHandler.SetProxy(currentHandlerProxy);
			
			if(_handlers == null)
				_handlers = new Dictionary<string, object>();
			
			if(_handlers.ContainsKey(address))
				throw new System.InvalidOperationException("Server Already Exists!");

			_handlers.Add (address,currentHandler);
		}

		protected override object initialize()
		{
			// Order matters here. The timer list and TimerHandler must exist before new_server
			// attaches them, and new_handler must run before new_server, whose processor is built
			// around currentHandler.
			serverTimers = new List<ServerTimer>();	
			timerHandler = new TimerHandler(handlerType.Type.Name,serverTimeoutInTicks,serverTimers,additionalHandler);
			
			new_handler();
			new_server();
			
			return currentHandler;
		}
		
		/// <summary>
		/// Runs on serverThread and blocks in server.Serve until the server stops; the abort from
		/// OnDestroy arrives here as ThreadAbortException and is logged as a shutdown.
		/// </summary>
		public void Serve()
		{
			try
			{
				UnityEngine.Debug.Log( handlerType.Type.Name + " Start Listening on [" + this.address + "] with Priority:" + this.serverPriority);
				server.Serve();
			}
			catch (ThreadAbortException  e)
			{
				UnityEngine.Debug.Log( handlerType.Type.Name + " Thread Listening on [" + this.address + "] is Abort");
			}
			catch(Exception e)
			{
				Debug.LogException(e);
			}
		}
		
		private void OnDestroy()
		{
			Type t = handlerType.Type;
			if(_handlers != null && _handlers.ContainsKey(address))
				_handlers.Remove(address);
			else
				Debug.LogError("Server Type " + t.Name + " does not initialized correctly!" );
			try
			{
				// Stop is called before the abort. Any failure, for instance when server or
				// serverThread was never set, is logged and leaves _isOpen unchanged.
				server.Stop();
				serverThread.Abort();
				UnityEngine.Debug.Log( handlerType.Type.Name + " Stop Listening");
				_isOpen = false;
			}
			catch(Exception e)
			{
				
				Debug.LogException(e);
			}
		}
	}
}
