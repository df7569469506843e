/*
 * Guards each client-side remote call. Ensure opens the transport when needed, fetches the
 * server's function list once per connection, and reports whether the named method is on that
 * list. The list is filled by calling a non-public validate_function_list method on the client
 * instance through reflection. The list is cleared whenever the open state seen on the previous
 * check differs from the current one, so a reconnect forces a new query. Transport and socket
 * failures while opening or querying close the connection and make Ensure return false; other
 * failures inside Ensure close the connection, are logged and are rethrown.
 */
using System;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;
using Thrift.Protocol;
using System.Collections.Generic;

namespace Thrift.Proxy
{
    public class ThriftClientProxy
    {
        readonly ClientProxy _instance;
        readonly Thrift.Transport.TTransport _transport;        
        readonly string _address;

        private readonly MethodInfo _function_list_query_function;
        private readonly object[] _emptyArgs;

        /// <summary>
        /// Open state seen on the previous check; a change in either direction resets the function
        /// list.
        /// </summary>
        private bool _is_open_last_time;

        private ClientProxyFuncList _remote_function_list;

        private bool is_heart_beat(string _methodName)
        {
            return _methodName.Equals("validate_ping");
        }

        public ThriftClientProxy(ClientProxy instance, TProtocol protocol, string address, ClientProxyFuncList remote_function_list)
        {
            _transport = protocol.Transport;            
            _address = address;
            _remote_function_list = remote_function_list;
            _remote_function_list.Reset();
            _is_open_last_time = false;
            // Looked up once, here. If the client type has no such non-public instance method,
            // this is null, and the first query fails in EnsureRemoteFunctionList's general catch,
            // which returns false.
            _function_list_query_function = instance.GetType().GetMethod(
                "validate_function_list",
                BindingFlags.NonPublic | BindingFlags.Instance);
            _emptyArgs = new object[] { };

            _instance = instance;
        }

        /// <summary>
        /// Returns true only when the transport is open, the list is loaded and it holds
        /// methodName. Ordinary functions are stored with a Try prefix, so a server function Login
        /// matches only TryLogin.
        /// </summary>
        public bool Ensure(string methodName)
        {
            try
            {
                if (EnsureTransportIsOpen() && EnsureRemoteFunctionList())
                {
                    if (_remote_function_list.Contains(methodName))
                    {
                        return true;
                    }
                    else
                    {
                        Debug.LogError("Server does not implement this function: " + methodName);

                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (TargetInvocationException exception)
            {
                // A wrapped transport exception is rethrown still wrapped; any other inner
                // exception is logged and then rethrown unwrapped.
                CloseConnection();
                if (exception.InnerException != null)
                {
                    if (exception.InnerException is Thrift.Transport.TTransportException)
                    {
                        throw exception;
                    }
                    else
                    {
                        // Heartbeat failures get a one-line error with the address in place of a
                        // full exception log.
                        if (is_heart_beat(methodName))
                        {
                            Debug.LogError("Heart Beat Failed at [" + _address + "] with error: " + exception.InnerException.Message);
                        }
                        else
                        {
                            Debug.LogException(exception.InnerException);
                        }
                        throw exception.InnerException;
                    }
                }
                else
                {
                    if (is_heart_beat(methodName))
                    {
                        Debug.LogError("Heart Beat Failed at [" + _address + "] with error: " + exception.Message);
                    }
                    else
                    {
                        Debug.LogException(exception);
                    }
                    throw exception;
                }
            }
            catch (Exception exception)
            {
                CloseConnection();
                if (is_heart_beat(methodName))
                {
                    Debug.LogError("Heart Beat Failed at [" + _address + "] with error: " + exception.Message);
                }
                else
                {
                    Debug.LogException(exception);
                }
                throw exception;
            }
        }

        /// <summary>
        /// Closes only an open transport; errors from closing are logged and swallowed, so the
        /// catch blocks that call this never throw from here.
        /// </summary>
        private void CloseConnection()
        {
            try
            {
                if (!_transport.IsOpen)
                {
                    return;
                }

                _transport.Close();
                Debug.Log("Thrift Client Diconnected at [" + _address + "]");
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
        }

        bool EnsureTransportIsOpen()
        {
            try
            {
                if (_instance == null)
                    throw new Exception("Internal Exception! Proxy instance is null.");

                // Already open, but closed on the previous check: this is a new connection, and
                // the cached list belongs to the old one.
                if (_transport.IsOpen)
                {
                    if (!_is_open_last_time)
                    {
                        _remote_function_list.Reset();
                        _is_open_last_time = true;
                    }
                    return true;
                }

                // Dropped since the previous check: the list is cleared before reopening so it is
                // queried again on the new connection.
                if (_is_open_last_time)
                {
                    _remote_function_list.Reset();
                    _is_open_last_time = false;
                }
				
                _transport.Open();
                _is_open_last_time = true;
                Debug.Log("Thrift Client Connected at [" + _address + "]");

                return true;
            }
            catch (Thrift.Transport.TTransportException)
            {
                CloseConnection();
                return false;
            }
            catch (SocketException)
            {
                CloseConnection();
                return false;
            }
            catch (Exception exception)
            {
                CloseConnection();
                Debug.LogException(exception);
                return false;
            }
        }

        private bool EnsureRemoteFunctionList()
        {
            try
            {
                // The query runs only while the list reports it is not initialized; every failure
                // path below resets the list so the next call queries again.
                if (!_remote_function_list.Initialized)
                {
                    List<string> result;
                    try
                    {
                        result = _function_list_query_function.Invoke(_instance, _emptyArgs) as List<string>;
                    }
                    catch (TargetInvocationException exception) when (exception.InnerException != null)
                    {
                        // Reflection wraps what the query throws; the catches below take it unwrapped.
                        throw exception.InnerException;
                    }

                    // Builds comma-separated names for the log line, with a trailing separator.
                    string log = "";
                    foreach (string function in result)
                    {
                        log += function;
                        log += ", ";
                        // The two built-in methods are stored as named; every other server
                        // function gets a Try prefix, so a reported Login is stored as TryLogin.
                        if (function.Equals("validate_ping") || function.Equals("validate_function_list"))
                        {
                            _remote_function_list.AddFunc(function);
                        }
                        else
                        {
                            _remote_function_list.AddFunc("Try" + function);
                        }
                    }

                    Debug.Log("Server side function of [" + _address + "] is " + log);
                }

                return true;
            }
            catch (Thrift.Transport.TTransportException)
            {
                _remote_function_list.Reset();
                CloseConnection();
                return false;
            }
            catch (Thrift.TApplicationException texception)
            {
                _remote_function_list.Reset();
                if (texception.Type != Thrift.TApplicationException.ExceptionType.InternalError)
                {
                    Debug.LogException(texception);
                }
                CloseConnection();
                return false;
            }
            catch (Exception exception)
            {
                _remote_function_list.Reset();
                CloseConnection();
                Debug.LogException(exception);
                return false;
            }
        }

        /// <summary>
        /// The finalizer closes the transport if it is still open.
        /// </summary>
        ~ThriftClientProxy()
        {
            CloseConnection();
        }
    }
}
