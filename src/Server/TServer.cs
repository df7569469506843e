using System;
using System.Collections.Generic;
using Thrift.Protocol;
using Thrift.Transport;

namespace Thrift.Server
{
    /// <summary>
    /// Accepts connections until Stop and serves the calls on each; the subclasses choose the
    /// thread that serves a connection.
    /// </summary>
    public abstract class TServer
    {
        /// <summary>
        /// How often routineContext is called while a connection waits for its next call.
        /// </summary>
        public const int RoutinePeriodInMilliSeconds = 100;

        protected readonly TProcessor processor;
        protected readonly TServerTransport serverTransport;
        protected readonly TProtocolFactory protocolFactory;
        protected TServerEventHandler serverEventHandler;

        private readonly List<TTransport> connections = new List<TTransport>();
        private volatile bool stop;

        protected TServer(TProcessor processor, TServerTransport serverTransport, TProtocolFactory protocolFactory)
        {
            this.processor = processor;
            this.serverTransport = serverTransport;
            this.protocolFactory = protocolFactory;
        }

        public void setEventHandler(TServerEventHandler handler)
        {
            serverEventHandler = handler;
        }

        /// <summary>
        /// Serves until Stop, on the calling thread.
        /// </summary>
        public void Serve()
        {
            if (serverEventHandler != null)
                serverEventHandler.preServe();
            while (!stop)
            {
                TTransport client;
                try
                {
                    client = serverTransport.Accept();
                }
                catch (TTransportException)
                {
                    if (stop)
                        break;
                    throw;
                }
                lock (connections)
                {
                    if (stop)
                    {
                        client.Close();
                        break;
                    }
                    connections.Add(client);
                }
                ServeConnection(client);
            }
        }

        /// <summary>
        /// Hands the connection to ServeCalls, on the thread that the server kind uses.
        /// </summary>
        protected abstract void ServeConnection(TTransport client);

        /// <summary>
        /// Serves the calls of one connection until it ends, it fails, or the server stops.
        /// </summary>
        protected void ServeCalls(TTransport client)
        {
            TProtocol input = protocolFactory.GetProtocol(client);
            TProtocol output = protocolFactory.GetProtocol(client);
            object context = null;
            try
            {
                if (serverEventHandler != null)
                    context = serverEventHandler.createContext(input, output);
                while (!stop)
                {
                    if (!client.Peek(RoutinePeriodInMilliSeconds))
                    {
                        if (serverEventHandler != null)
                            serverEventHandler.routineContext(context);
                        continue;
                    }
                    if (serverEventHandler != null)
                        serverEventHandler.processContext(context, client);
                    if (!processor.Process(input, output))
                        break;
                }
            }
            catch (TTransportException)
            {
                // The client went away, or the connection was ended on purpose.
            }
            catch (Exception e)
            {
                if (!stop)
                    Console.Error.WriteLine("Thrift server connection ended: " + e);
            }
            finally
            {
                if (serverEventHandler != null && context != null)
                    serverEventHandler.deleteContext(context, input, output);
                lock (connections)
                    connections.Remove(client);
                client.Close();
            }
        }

        /// <summary>
        /// Makes Serve return and ends every connection it serves.
        /// </summary>
        public void Stop()
        {
            stop = true;
            serverTransport.Close();
            lock (connections)
            {
                foreach (TTransport client in connections)
                    client.Close();
            }
        }
    }
}
