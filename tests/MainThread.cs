using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;
using Thrift.Configuration;
using Thrift.Unity.Multicast;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Thrift.Unity.Tests
{
    /// <summary>
    /// Unity's main thread for a test: a foreground thread that runs frames without sleeping, and
    /// quits when disposed. What must happen on the main thread is handed to it with Do.
    /// </summary>
    public sealed class MainThread : IDisposable
    {
        private readonly ConcurrentQueue<Action> work = new ConcurrentQueue<Action>();
        private volatile bool quit;

        public MainThread()
        {
            Thread = new Thread(Run);
            Thread.Start();
        }

        public Thread Thread { get; private set; }

        private void Run()
        {
            while (!quit)
            {
                Action action;
                while (work.TryDequeue(out action))
                    action();
                Player.RunFrame();
                Thread.Yield();
            }
            Player.Quit();
        }

        /// <summary>
        /// Runs f on the main thread between two frames and waits for its result.
        /// </summary>
        public T Do<T>(Func<T> f)
        {
            T result = default(T);
            Exception error = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            work.Enqueue(() =>
            {
                try { result = f(); }
                catch (Exception e) { error = e; }
                done.Set();
            });
            Assert.True(done.Wait(10000), "the main thread did not answer");
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
            return result;
        }

        public void Do(Action action)
        {
            Do(() => { action(); return 0; });
        }

        public void Dispose()
        {
            quit = true;
            // A main thread stuck in a call must not keep the test run alive.
            if (!Thread.Join(10000))
                Thread.Abort();
        }

        /// <summary>
        /// The cluster's settings as a game sets them at start-up: named pipes, binary, a thread pool.
        /// </summary>
        public static void Configure(int serverTimeout, int clientTimeout, string hubAddress = "NOHUB")
        {
            CentralConnectionConfig.config = new CentralHubConfig(false, typeof(CentralHubHandler).FullName, hubAddress, ServerPriority.Normal,
                ServerType.ThreadPool, TransportType.NamedPipe, ProtocolType.Binary, serverTimeout, clientTimeout);
        }

        /// <summary>
        /// Creates under a group of its own what create makes, as a game groups the library's
        /// objects, so that destroying the group destroys them.
        /// </summary>
        public static T Grouped<T>(GameObject group, Func<T> create)
        {
            UnityThriftBase.GroupTransform = group.transform;
            try { return create(); }
            finally { UnityThriftBase.GroupTransform = null; }
        }

        public static bool Eventually(Func<bool> condition)
        {
            return SpinWait.SpinUntil(condition, 5000);
        }
    }

    public class ChatHandler : Chat.Handler
    {
        public readonly List<string> Said = new List<string>();
        public readonly List<string> Shouted = new List<string>();

        public override void Say(string text)
        {
            Said.Add(text);
        }

        public override void Shout(string text)
        {
            Shouted.Add(text);
        }
    }

    public class EchoHandler : ConnectionConfigRequest.Handler
    {
        public Thread CalledOn;

        public override ConnectionConfig GetMulticastConnectionConfig(string mainConnectionAddress, string typeName, bool isClient, int processId, List<string> funcList, string customizedAddress)
        {
            CalledOn = Thread.CurrentThread;
            if (typeName == "THROW")
                throw new InvalidOperationException("thrown on purpose");
            return typeName == null ? null : new ConnectionConfig(mainConnectionAddress + "/" + typeName, TransportType.Socket, ProtocolType.JSON, ServerType.Threaded, ServerPriority.High, processId, funcList.Count);
        }
    }
}
