/*
 * Runs handler calls on the Unity main thread for ThriftHandlerProxy. Initialize registers Serve
 * with the scheduler at the given priority. Each Serve answers the one call waiting in the shared
 * slot, then drains every one-way queue. Both sides share the public fields below under
 * messageLock and onewaymessageLock.
 */
using Thrift.Protocol;
using Thrift.Transport;
using System;
using System.Collections;
using System.Threading;
using UnityEngine;
using System.Reflection;
using System.Collections.Generic;
using Thrift.Configuration;
using Thrift.Extension;

namespace Thrift.Proxy
{
    public class UnityHandlerProxyBehaviour : MonoBehaviour
    {
        HandlerProxy _instance;

        private bool initialized = false;

        /// <summary>
        /// Handoff slot: a network thread sets inputMessage and waits on this lock. Serve then
        /// fills outputMessage or outputException, clears inputMessage and pulses.
        /// </summary>
        public object messageLock = new object();
        public CallMsg inputMessage;
        public object outputMessage;
        public Exception outputException;
        public object onewaymessageLock = new object();
        public Dictionary<string, Queue<CallMsg>> onewayMessages;

        [HideInInspector]
        public bool stop = false;

        [HideInInspector]
        public ServerPriority priority;

        public void Initialize(HandlerProxy instance, ServerPriority _priority = ServerPriority.Normal)
        {
            _instance = instance;
            priority = _priority;

            UnityServerScheduler.Register(priority, Serve);

            initialized = true;
        }

        public object DirectCall(CallMsg inMsg)
        {
            MethodInfo method = _instance.GetType().GetMethod(inMsg.methodName, BindingFlags.Instance | BindingFlags.Public);
            try
            {
                object result = method.Invoke(_instance, inMsg.args);
                // A null result is returned as is, even for methods that return a struct type.
                if (result == null)
                    return null;
                Type returnType = method.ReturnType;
                // Results whose type implements TBase are serialized with the binary protocol and
                // deserialized again as the return type before they are returned.
                if (returnType != typeof(void) && typeof(TBase).IsAssignableFrom(returnType))
                {
                    byte[] buffer =
                        TMemoryBuffer.Serialize<TBinaryProtocol>((TAbstractBase)result);
                    return TMemoryBuffer.DeSerialize<TBinaryProtocol>(buffer, returnType);
                }
                return result;
            }
            catch (Exception e)
            {
                // Every failure is logged here, and a reflection wrapper is stripped so callers
                // see the handler's own exception.
                Debug.LogException(e);
                if ((e is TargetInvocationException) && (e.InnerException != null))
                    throw e.InnerException;
                throw e;
            }
        }

        void Serve()
        {
            // stop is set by ThriftHandlerProxy's finalizer; destroying the object leads to
            // OnDestroy, which unregisters Serve.
            if (stop)
            {
                Destroy(gameObject);
            }

            if (initialized)
            {
                lock (messageLock)
                {
                    if (inputMessage != null)
                    {
                        try
                        {
                            outputMessage = DirectCall(inputMessage);
                        }
                        catch (Exception e)
                        {
                            outputException = e;
                        }
                        // Cleared only after the result is stored, because the waiting thread's
                        // loop ends when inputMessage is null.
                        inputMessage = null;
                        // Wakes the network thread blocked in Invoke, which throws what DirectCall
                        // threw.
                        Monitor.Pulse(messageLock);
                    }
                }

                lock (onewaymessageLock)
                {
                    if (onewayMessages != null)
                    {
                        // Each method's queue is drained in arrival order, and return values are
                        // discarded.
                        foreach (Queue<CallMsg> messages in onewayMessages.Values)
                        {
                            while (messages.Count > 0)
                            {
                                CallMsg msg = messages.Dequeue();
                                DirectCall(msg);
                            }
                        }
                        onewayMessages.Clear();
                    }
                }
            }
        }

        void OnDestroy()
        {
            // Setting stop before the pulse lets a thread still waiting in Invoke leave its loop
            // and fail as interrupted.
            stop = true;
            UnityServerScheduler.Unregister(priority, Serve);

            if (inputMessage != null)
            {
                lock (messageLock)
                {
                    Monitor.Pulse(messageLock);
                }
            }
        }
    }
}
