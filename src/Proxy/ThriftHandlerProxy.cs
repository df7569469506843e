/*
 * Carries remote calls that arrive on network threads over to the Unity main thread, where the
 * handler runs. The constructor records its calling thread as the main thread and creates a
 * GameObject whose UnityHandlerProxyBehaviour is scheduled to serve calls. Invoke sorts each call.
 * Heartbeats return at once. Function-list queries, and calls made on the main thread, run
 * directly. One-way calls are queued per method. All other calls are placed in the behaviour's
 * shared slot, and the caller waits for the result.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Reflection;
using Thrift.Transport;
using UnityEngine;
using Thrift.Protocol;
using Thrift.Configuration;
using Thrift.Extension;
using Thrift.Unity;

namespace Thrift.Proxy
{
    /// <summary>
    /// One queued or handed-over call: the handler method's name and its arguments.
    /// </summary>
    public class CallMsg
    {
        public string methodName;
        public object[] args;
    }

    public class ThriftHandlerProxy
    {
        readonly HandlerProxy _instance;

        readonly UnityHandlerProxyBehaviour _behaviour;

        readonly Thread _unity_main_thread;

        readonly Type _clientType;
        /// <summary>
        /// Cache of which method names are one-way, filled lazily by is_one_way_call.
        /// </summary>
        Dictionary<string, bool> _isOneWayCallDict;
        object oneWayCallLock = new object();

        /// <summary>
        /// Serializes handoffs from all network threads, so at most one call sits in the
        /// behaviour's input slot at a time.
        /// </summary>
        object multithreadLock = new object();

        public ThriftHandlerProxy(object instance, Type clientType, ServerPriority serverPriority)
        {
            lock (multithreadLock)
            {
                _unity_main_thread = Thread.CurrentThread;
                _clientType = clientType;

                // Parented under the shared group transform when one exists; otherwise kept alive
                // across scene loads on its own.
                GameObject obj = new GameObject("Proxy of [" + instance.GetType().Name + "]");
                if (UnityThriftBase.GroupTransform != null)
                {
                    obj.transform.SetParent(UnityThriftBase.GroupTransform);
                }
                else
                {
                    GameObject.DontDestroyOnLoad(obj);
                }
                _behaviour = obj.AddComponent<UnityHandlerProxyBehaviour>();

                _instance = instance as HandlerProxy;
                _behaviour.Initialize(_instance, serverPriority);
            }
        }

        private bool current_thread_unity()
        {
            return Thread.CurrentThread == _unity_main_thread;
        }

        private bool unity_thread_running()
        {
            return _unity_main_thread != null && _unity_main_thread.IsAlive;
        }

        private bool is_one_way_call(string _methodName)
        {
            // Network threads ask at once; the lock keeps the cache whole.
            lock (oneWayCallLock)
            {
                if (_isOneWayCallDict == null)
                {
                    _isOneWayCallDict = new Dictionary<string, bool>();
                }

                if (_isOneWayCallDict.ContainsKey(_methodName))
                {
                    return _isOneWayCallDict[_methodName];
                }

                // A one-way method in the generated client has a send_ method and no recv_ method.
                // With send_Notify present and no recv_Notify, Notify is one-way; a name with
                // neither method counts as not one-way.
                MethodInfo sendMethod = _clientType.GetMethod("send_" + _methodName, BindingFlags.NonPublic | BindingFlags.Instance);
                MethodInfo recvMethod = _clientType.GetMethod("recv_" + _methodName, BindingFlags.NonPublic | BindingFlags.Instance);

                bool result = (sendMethod != null) && (recvMethod == null);

                _isOneWayCallDict.Add(_methodName, result);
                return result;
            }
        }

        private bool is_heart_beat(string _methodName)
        {
            return _methodName.Equals("validate_ping");
        }

        private bool is_function_query(string _methodName)
        {
            return _methodName.Equals("validate_function_list");
        }

        public object Invoke(string methodName, object[] args)
        {
            // Fails as interrupted once the main thread has ended or the behaviour is gone, before
            // any call is attempted; Unity's null check is also true after the object is
            // destroyed.
            if (_behaviour == null || !unity_thread_running())
            {
                throw new TTransportException(TTransportException.ExceptionType.Interrupted);
            }

            CallMsg msg = new CallMsg();
            msg.methodName = methodName;
            msg.args = args;

            // Heartbeats are answered here with null, and the handler is never called.
            if (is_heart_beat(methodName))
            {
                return null;
            }
            else if (is_function_query(methodName))
            {
                // The function-list query runs on the calling thread and does not wait for the
                // main thread.
                lock (multithreadLock)
                {
                    return _behaviour.DirectCall(msg);
                }
            }
            else if (is_one_way_call(methodName))
            {
                lock (multithreadLock)
                {
                    lock (_behaviour.onewaymessageLock)
                    {
                        if (_behaviour.onewayMessages == null)
                        {
                            _behaviour.onewayMessages = new Dictionary<string, Queue<CallMsg>>();
                        }

                        // Important methods queue without limit. Others keep at most
                        // MaxOnewayMsgQueueAllowed messages and drop the oldest first: with the
                        // default of 10, an eleventh unserved Notify evicts the first. A method's
                        // first message creates its queue, and Serve clears the dictionary after
                        // draining, so later messages start a new queue.
                        if (_behaviour.onewayMessages.ContainsKey(methodName))
                        {
                            if (_instance.importantMsgList != null && _instance.importantMsgList.Contains(methodName))
                            {
                                _behaviour.onewayMessages[methodName].Enqueue(msg);
                            }
                            else
                            {
                                if (_behaviour.onewayMessages[methodName].Count >= _instance.MaxOnewayMsgQueueAllowed)
                                {
                                    _behaviour.onewayMessages[methodName].Dequeue();
                                }
                                _behaviour.onewayMessages[methodName].Enqueue(msg);
                            }
                        }
                        else
                        {
                            Queue<CallMsg> queue = new Queue<CallMsg>();
                            queue.Enqueue(msg);
                            _behaviour.onewayMessages.Add(methodName, queue);
                        }
                    }
                }
                return null;
            }
            else if (current_thread_unity())
            {
                return _behaviour.DirectCall(msg);
            }
            else
            {
                lock (multithreadLock)
                {
                    lock (_behaviour.messageLock)
                    {
                        // Clears results left by the previous call before filling the slot that
                        // Serve reads.
                        _behaviour.outputMessage = null;
                        _behaviour.outputException = null;
                        _behaviour.inputMessage = msg;

                        // Wait releases messageLock so Serve can run; the loop handles spurious
                        // wakeups and ends once Serve has taken the call, whatever the handler
                        // returned, null included.
                        while (_behaviour.inputMessage != null && !_behaviour.stop)
                            Monitor.Wait(_behaviour.messageLock);

                        // If stop was set while waiting, the behaviour was destroyed or finalized,
                        // so the call fails as interrupted.
                        if (_behaviour.stop)
                        {
                            throw new TTransportException(TTransportException.ExceptionType.Interrupted);
                        }
                        if (_behaviour.outputException != null)
                        {
                            throw _behaviour.outputException;
                        }
                        return _behaviour.outputMessage;
                    }
                }
            }
        }

        /// <summary>
        /// The finalizer marks the behaviour stopped so that waiters and Serve see it, then
        /// destroys its GameObject.
        /// </summary>
        ~ThriftHandlerProxy()
        {
            lock (multithreadLock)
            {
                if (_behaviour != null)
                {
                    _behaviour.stop = true;
                }
            }
            if (_behaviour != null && _behaviour.gameObject != null)
            {
                Debug.Log("Destroy Handler Proxy Object");
                UnityEngine.Object.Destroy(_behaviour.gameObject);
            }
        }
    }
}
