/*
 * End-to-end tests of the library's servers and clients inside one process, with a MainThread
 * running frames in place of Unity's loop. Each test first sets the shared configuration with
 * MainThread.Configure. It then creates servers and clients through main.Do, so their components
 * live on the main thread. Calls come from the test thread or from tasks, and the test waits with
 * Eventually or SpinUntil for effects that appear on later frames. Named pipes are the transport
 * unless a test switches CentralConnectionConfig.config to sockets, and one test starts the
 * example program as a separate hub process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Thrift.Configuration;
using Thrift.Extension;
using Thrift.Transport;
using Thrift.Unity.Multicast;
using UnityEngine;
using Xunit;

namespace Thrift.Unity.Tests
{
    /// <summary>
    /// One test a job, through the library as a game joins it. The servers are this process's,
    /// so two-way calls come from the test's thread while the main thread runs frames.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void ServedHandlerAnswersOnTheMainThread()
        {
            MainThread.Configure(3000, 10000);
            using (MainThread main = new MainThread())
            {
                EchoHandler handler = main.Do(() => UnityThriftServer.Get<EchoHandler>("SERVE"));
                // Connected on the main thread, whose first heartbeat then runs before the call.
                ConnectionConfigRequest.Client client = main.Do(() => UnityThriftClient.Get<ConnectionConfigRequest.Client>("SERVE"));
                Assert.True(main.Do(() => UnityThriftClient.Validate<ConnectionConfigRequest.Client>("SERVE")));
                main.Do(() => { });

                ConnectionConfig result;
                // Called from the test thread while the main thread keeps running frames; the
                // handler records the thread it ran on, which must be main.Thread.
                Assert.True(client.TryGetMulticastConnectionConfig("main", "TYPE", true, 7, new List<string> { "f" }, null, out result));
                Assert.Same(main.Thread, handler.CalledOn);
                // EchoHandler builds the address from its first two arguments, puts processId (7
                // here) in the server timeout, and puts the list's length in the client timeout.
                Assert.Equal("main/TYPE", result.Address);
                Assert.Equal(ServerPriority.High, result.ServerPriority);
                Assert.Equal(7, result.ServerTimeout);
                // A null answer returns too, as null.
                Task<bool> answeredNull = Task.Run(() => client.TryGetMulticastConnectionConfig("main", null, true, 7, new List<string>(), null, out result));
                Assert.True(answeredNull.Wait(5000) && answeredNull.Result);
                Assert.Null(result);

                // A call that comes while the main thread sleeps waits for its next frame.
                ManualResetEventSlim asleep = new ManualResetEventSlim();
                Task sleeping = Task.Run(() => main.Do(() => { asleep.Set(); Thread.Sleep(500); }));
                asleep.Wait();
                // Made while the main thread is inside the sleep; the true result shows the call
                // was held until a frame, not dropped.
                Assert.True(client.TryGetMulticastConnectionConfig("main", "TYPE", true, 7, new List<string>(), null, out result));
                sleeping.Wait();
                // A handler that throws fails the call instead of holding it.
                Task<bool> failed = Task.Run(() => client.TryGetMulticastConnectionConfig("main", "THROW", true, 7, new List<string>(), null, out result));
                // The wait bounds the call at five seconds, so a call that was held instead of
                // failed would fail this assertion.
                Assert.True(failed.Wait(5000));
                Assert.False(failed.Result);
            }
        }

        [Fact]
        public void OverSocketsAServiceIsFoundAtTheAddressItsNameGives()
        {
            // Sockets need a host and a port. The hub address is the only one given here, and the
            // server and client below are created without a name of their own.
            MainThread.Configure(3000, 10000, "127.0.0.1:47000");
            CentralConnectionConfig.config.TransportType = TransportType.Socket;
            using (MainThread main = new MainThread())
            {
                main.Do(() => UnityThriftServer.Get<EchoHandler>());
                ConnectionConfigRequest.Client client = main.Do(() => UnityThriftClient.Get<ConnectionConfigRequest.Client>());
                Assert.True(main.Do(() => UnityThriftClient.Validate<ConnectionConfigRequest.Client>()));
                // The first heartbeat fetches the function list, and must end before the call.
                Assert.True(MainThread.Eventually(() => main.Do(() =>
                    UnityThriftClient.ValidateFunction<ConnectionConfigRequest.Client>("TryGetMulticastConnectionConfig"))));

                ConnectionConfig result;
                Assert.True(client.TryGetMulticastConnectionConfig("main", "TYPE", true, 7, new List<string>(), null, out result));
                Assert.Equal("main/TYPE", result.Address);
            }
        }

        [Fact]
        public void OnewayCallsWaitForTheNextFrameInQueuesPerFunction()
        {
            MainThread.Configure(3000, 10000);
            using (MainThread main = new MainThread())
            {
                ChatHandler handler = main.Do(() => UnityThriftServer.Get<ChatHandler>());
                // Marking Shout as important changes how its queue is kept between frames; the
                // assertions below compare it with Say.
                handler.MarkOnewayMessageAsImportant("Shout");
                int heardBeforeFrame = main.Do(() =>
                {
                    Chat.Client client = UnityThriftClient.Get<Chat.Client>();
                    // All 24 oneway calls and the ping run inside one Do, so no frame runs between
                    // them and the handler has heard none of them yet.
                    for (int i = 0; i < 12; i++)
                    {
                        client.TrySay("say" + i);
                        client.TryShout("shout" + i);
                    }
                    // The server answers a heartbeat after it has queued every call before it.
                    typeof(Chat.Client).GetMethod("validate_ping", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(client, null);
                    return handler.Said.Count + handler.Shouted.Count;
                });
                // One more frame delivers the queued calls.
                main.Do(() => { });

                Assert.Equal(0, heardBeforeFrame);
                // Say's queue keeps only the ten newest, say2 to say11, and drops say0 and say1.
                // Shout, marked important, keeps all twelve in order.
                Assert.Equal(Enumerable.Range(2, 10).Select(i => "say" + i), handler.Said);
                Assert.Equal(Enumerable.Range(0, 12).Select(i => "shout" + i), handler.Shouted);
            }
        }

        [Fact]
        public void TryReachesTheServerAndRefusesWhatItDoesNotList()
        {
            MainThread.Configure(3000, 10000);
            using (MainThread main = new MainThread())
            {
                ChatHandler handler = main.Do(() => UnityThriftServer.Get<ChatHandler>("CALL"));
                main.Do(() => UnityThriftServer.Get<EchoHandler>("OTHER"));

                Assert.True(main.Do(() => UnityThriftClient.Get<Chat.Client>("CALL").TrySay("hello")));
                Assert.True(MainThread.Eventually(() => handler.Said.Contains("hello")));
                // The OTHER server serves ConnectionConfigRequest, whose function list has no Say,
                // so TrySay returns false.
                Assert.False(main.Do(() => UnityThriftClient.Get<Chat.Client>("OTHER").TrySay("lost")));
            }
        }

        [Fact]
        public void HeartbeatKeepsTheConnectionAndReplacesTheClientWhenTheServerGoes()
        {
            // Short timeouts: the server's is 600 ms and the client's is 150 ms, so the 1.5 s
            // sleep below spans several periods of each.
            MainThread.Configure(600, 150);
            using (MainThread main = new MainThread())
            {
                GameObject group = main.Do(() => new GameObject("server"));
                main.Do(() => MainThread.Grouped(group, () => UnityThriftServer.Get<ChatHandler>("BEAT")));
                Chat.Client client = main.Do(() => UnityThriftClient.Get<Chat.Client>("BEAT"));
                Assert.True(main.Do(() => UnityThriftClient.Validate<Chat.Client>("BEAT")));

                Thread.Sleep(1500);
                // The connection lived through the sleep, so Get still returns the same client
                // object.
                Assert.Same(client, main.Do(() => UnityThriftClient.Get<Chat.Client>("BEAT")));

                main.Do(() => UnityEngine.Object.Destroy(group));
                // Destroying the group takes the server's components down, and Get eventually
                // hands out a different client.
                Assert.True(MainThread.Eventually(() => client != main.Do(() => UnityThriftClient.Get<Chat.Client>("BEAT"))));

                // A new server under the same name is reachable through the replacement client.
                ChatHandler restarted = main.Do(() => UnityThriftServer.Get<ChatHandler>("BEAT"));
                Assert.True(main.Do(() => UnityThriftClient.Get<Chat.Client>("BEAT").TrySay("again")));
                Assert.True(MainThread.Eventually(() => restarted.Said.Contains("again")));
            }
        }

        [Fact]
        public void ServerClosesAConnectionIdleLongerThanItsTimeout()
        {
            MainThread.Configure(300, 10000);
            using (MainThread main = new MainThread())
            {
                main.Do(() => UnityThriftServer.Get<ChatHandler>("IDLE"));
                // A raw transport with no protocol and no client, so nothing is ever sent on it.
                TTransport idle = UnityThriftExtension.GetClientTransport(TransportType.NamedPipe, "IDLE");
                idle.Open();
                Stopwatch watch = Stopwatch.StartNew();

                Assert.True(idle.Peek(3000));
                // Peek returns once the server closes the connection, and a read of zero bytes
                // marks the end of the stream. The elapsed time must sit near the 300 ms server
                // timeout, between 250 and 2000 ms.
                Assert.Equal(0, idle.Read(new byte[1], 0, 1));
                Assert.InRange(watch.ElapsedMilliseconds, 250, 2000);
            }
        }

        [Fact]
        public void ValidationAnswersForServersClientsFunctionsAndTheHub()
        {
            MainThread.Configure(3000, 10000);
            using (MainThread main = new MainThread())
            {
                Stopwatch watch = Stopwatch.StartNew();
                // No server named VALID exists yet, and the check must fail within 2 s rather than
                // hang.
                Assert.False(main.Do(() => UnityThriftClient.ValidateOnce<ConnectionConfigRequest.Client>("VALID", true)));
                Assert.InRange(watch.ElapsedMilliseconds, 0, 2000);

                main.Do(() => UnityThriftServer.Get<EchoHandler>("VALID"));
                Assert.True(main.Do(() => UnityThriftClient.ValidateOnce<ConnectionConfigRequest.Client>("VALID")));
                Assert.True(main.Do(() => UnityThriftClient.Validate<ConnectionConfigRequest.Client>("VALID")));
                // The first heartbeat fetches the server's function list.
                Assert.True(MainThread.Eventually(() => main.Do(() =>
                    UnityThriftClient.ValidateFunction<ConnectionConfigRequest.Client>("VALID", "TryGetMulticastConnectionConfig", false))));
                // TrySay is not in this server's function list.
                Assert.False(main.Do(() => UnityThriftClient.ValidateFunction<ConnectionConfigRequest.Client>("VALID", "TrySay", false)));
                // With the default hub address from Configure, nothing answers as a hub, so the
                // hub check fails and GetClient returns null.
                Assert.False(main.Do(() => UnityThriftClient.ValidateCentralHub()));
                Assert.Null(main.Do(() => UnityThriftMulticast.GetClient<ConnectionConfigRequest.Client, Listener>()));
            }
        }

        /// <summary>
        /// The handler a multicast client hears on; it records each mainConnectionAddress it is
        /// given and answers null.
        /// </summary>
        public class Listener : ConnectionConfigRequest.Handler
        {
            public readonly List<string> Heard = new List<string>();

            public override ConnectionConfig GetMulticastConnectionConfig(string mainConnectionAddress, string typeName, bool isClient, int processId, List<string> funcList, string customizedAddress)
            {
                Heard.Add(mainConnectionAddress);
                return null;
            }
        }

        /// <summary>
        /// The example's hub, in a process of its own, is the central hub and the multicast server.
        /// </summary>
        [Fact]
        public void MulticastClientJoinsThroughTheHubAndHearsTheServer()
        {
            MainThread.Configure(3000, 1000, "ThriftCentralHub");
            // The example program runs under mono with the arguments hub and 30, and serves the
            // hub at the pipe name given to Configure.
            using (Process hub = Process.Start(new ProcessStartInfo("mono", "\"" + System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Example.exe") + "\" hub 30") { UseShellExecute = false }))
            using (MainThread main = new MainThread())
            {
                try
                {
                    // Allows up to 15 s for the hub process to start.
                    Assert.True(SpinWait.SpinUntil(() => main.Do(() => UnityThriftClient.ValidateCentralHub()), 15000));
                    MulticastClient<ConnectionConfigRequest.Client, Listener> joined =
                        main.Do(() => UnityThriftMulticast.GetClient<ConnectionConfigRequest.Client, Listener>());
                    // The hub's message reaches the Listener as the first argument of
                    // GetMulticastConnectionConfig.
                    Assert.True(SpinWait.SpinUntil(() => joined.Handler.Heard.Contains("Hello from the hub"), 10000));
                }
                finally
                {
                    // Kills the hub only if it is still running, so the process does not outlive
                    // the test.
                    if (!hub.HasExited)
                        hub.Kill();
                }
            }
        }

        [Fact]
        public void DestroyingAServersObjectStopsItListening()
        {
            MainThread.Configure(3000, 10000);
            using (MainThread main = new MainThread())
            {
                GameObject group = main.Do(() => new GameObject("server"));
                main.Do(() => MainThread.Grouped(group, () => UnityThriftServer.Get<ChatHandler>("STOP")));
                Assert.True(main.Do(() => UnityThriftClient.ValidateOnce<Chat.Client>("STOP", true)));

                main.Do(() => UnityEngine.Object.Destroy(group));
                // Destroy takes effect at the end of the frame after the Do above, and this empty
                // Do returns only after that frame has ended.
                main.Do(() => { });
                // With the server's components destroyed, nothing listens on STOP, so validation
                // fails.
                Assert.False(main.Do(() => UnityThriftClient.ValidateOnce<Chat.Client>("STOP", true)));
            }
        }
    }
}
