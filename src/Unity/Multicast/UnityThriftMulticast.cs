/*
 * Builds the two ends of a multicast link: a server side that hosts a handler, and a client side
 * that pairs a client proxy with its own callback handler server. The callback server's settings
 * come from a central hub. When this process is the hub, they come from the in-process hub server;
 * otherwise they come from the hub client. Handlers and clients are obtained through
 * UnityThriftServer.Get and UnityThriftClient.Get, which reuse any object already registered at
 * the same address.
 */
using System.Reflection;
using Thrift.Configuration;
using Thrift.Extension;
using Thrift.Proxy;
using Thrift.Transport;
using UnityEngine;

namespace Thrift.Unity.Multicast
{

    public class UnityThriftMulticast
    {
        /// <summary>
        /// Returns null whenever the hub cannot supply a configuration: the hub server is null, the
        /// hub client cannot be reached, or the request reports failure. The type t contributes its
        /// upper-case name and its function list to the request, alongside the main address, the
        /// isClient flag and this process's id; the last argument is null in both branches.
        /// </summary>
        internal static ConnectionConfig GetMulticastConfig(string mainConnectionAddress, System.Type t, bool isClient)
        {
            if (CentralConnectionConfig.config.IsCentralHub)
            {
                var server = UnityThriftServer.GetDefaultServer();
                if (server != null)
                {
                    // The default server is typed as object, so the hub method is found by name as
                    // a public instance method and invoked by reflection; a result that is not a
                    // ConnectionConfig becomes null.
                    return server.GetType().GetMethod("GetMulticastConnectionConfig", BindingFlags.Instance | BindingFlags.Public).Invoke(server,
                        new object[] { mainConnectionAddress, UnityThriftBase.GetTypeUpperName(t), isClient, UnityThriftBase.GetCurrentProcessId(), UnityThriftBase.GetFuncList(t), null }) as ConnectionConfig;
                }
            }
            else
            {
                ConnectionConfigRequest.Client client = null;
                try
                {
                    client = UnityThriftClient.GetDefaultClient();
                }
                catch (TTransportException e)
                {
                    Debug.Log(e.Message);
                    return null;
                }
                if (client != null)
                {
                    ConnectionConfig config;
                    if (client
                        .TryGetMulticastConnectionConfig(mainConnectionAddress, UnityThriftBase.GetTypeUpperName(t), isClient,
                            UnityThriftBase.GetCurrentProcessId(), UnityThriftBase.GetFuncList(t), null, out config))
                    {
                        return config;
                    }
                    else
                    {
                        Debug.LogError("Request Connection Configuration from " + CentralConnectionConfig.config.Address +
                                       " with transport " + CentralConnectionConfig.config.TransportType + " failed!");
                    }
                }
            }
            return null;
        }

        public static MulticastServer<C, H> GetServer<C, H>() where C : ClientProxy where H : HandlerProxy
        {

            var server = new MulticastServer<C, H>();

            var handlerType = typeof(H);
            // The handler listens at the address and settings declared for H, except that the
            // server type is always ThreadPool whatever H declares.
            server.Handler = UnityThriftServer.Get(handlerType, UnityThriftBase.GetAddress(handlerType), UnityThriftBase.GetPriority(handlerType),
                ServerType.ThreadPool, UnityThriftBase.GetTransportType(handlerType), UnityThriftBase.GetProtocolType(handlerType),
                UnityThriftBase.GetServerTimeout(handlerType), UnityThriftBase.GetClientTimeout(handlerType)) as H;

            Debug.Log("Create Multicast Server: Client[" + typeof(C) + "], Handler[" + typeof(H) + "]");
            //Force To Serve
            UnityServerScheduler.Register(ServerPriority.Normal, server.CheckNewConfig);
            return server;
        }

        public static MulticastClient<C, H> GetClient<C, H>() where C : ClientProxy where H : HandlerProxy
        {

            var client = new MulticastClient<C, H>();
            client.Client = UnityThriftClient.Get<C>();
            Debug.Log("Create Multicast Client: Client[" + typeof(C) + "], Handler[" + typeof(H) + "]");
            // The main address sent to the hub is C's own declared address, and the settings are
            // requested for the handler type H with isClient false.
            var config = GetMulticastConfig(UnityThriftBase.GetAddress(typeof(C)), typeof(H), false);
            // Without settings there is no callback server to start, so there is no client either.
            if (config == null)
            {
                Debug.LogError("Create Multicast Client side Server failed: no connection configuration for Handler[" + typeof(H) + "]");
                return null;
            }
            // Every setting of the callback server, including address, priority and server type,
            // comes from the hub's configuration rather than from H's declared values.
            client.Handler = UnityThriftServer.Get(typeof(H), config.Address, config.ServerPriority,
                config.ServerType, config.TransportType, config.ProtocolType, config.ServerTimeout, config.ClientTimeout) as H;
            Debug.Log("Create Multicast Client side Server: Client[" + typeof(C) + "], Handler[" + typeof(H) + "]");
            return client;
        }
    }
}
