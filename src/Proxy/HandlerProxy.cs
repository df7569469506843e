/*
 * Base for server-side handlers. It forwards calls through an attached ThriftHandlerProxy and
 * holds per-handler settings for one-way queues: a cap on how many messages are queued per method,
 * and a list of method names whose queued messages are never dropped.
 */
using System;
using System.Collections.Generic;
using Thrift.Transport;
using UnityEngine;
using Thrift.Protocol;
using Thrift.Configuration;
using Thrift.Extension;
using Thrift.Unity;

namespace Thrift.Proxy
{
    public abstract class HandlerProxy
    {
        protected ThriftHandlerProxy handlerProxy;

        public int MaxOnewayMsgQueueAllowed { get; set; } = 10;

        public void SetProxy(ThriftHandlerProxy _proxy)
        {
            handlerProxy = _proxy;
        }

        public List<string> importantMsgList = new List<string>();

        public void MarkOnewayMessageAsImportant(string message_name)
        {
            if (importantMsgList == null)
            {
                importantMsgList = new List<string>();
            }

            if (importantMsgList.Contains(message_name))
            {
                return;
            }

            importantMsgList.Add(message_name);
        }

        /// <summary>
        /// Returns null until SetProxy has been called, and does not forward the call.
        /// </summary>
        public object Invoke(string methodName, object[] args)
        {
            if (handlerProxy != null)
                return handlerProxy.Invoke(methodName, args);
            return null;
        }
    }
}
