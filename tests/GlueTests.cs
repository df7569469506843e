/*
 * Tests two pieces that sit between the library and the player loop: the per-frame scheduler and
 * the central hub's address handler. The first test registers actions at several priorities and
 * runs two frames. The second drives CentralHubHandler directly, with no servers, to check the
 * addresses it hands out and the order in which it hands them on.
 */
using System;
using System.Collections.Generic;
using Thrift.Configuration;
using Thrift.Extension;
using Thrift.Unity.Multicast;
using UnityEngine;
using Xunit;

namespace Thrift.Unity.Tests
{
    public class GlueTests
    {
        [Fact]
        public void SchedulerRunsHighestPriorityFirstAndGoesOnPastAThrowingAction()
        {
            List<string> ran = new List<string>();
            Action low = () => ran.Add("low");
            UnityServerScheduler.Register(ServerPriority.Low, low);
            UnityServerScheduler.Register(ServerPriority.Normal, () => ran.Add("normal 1"));
            UnityServerScheduler.Register(ServerPriority.Highest, () => { ran.Add("highest"); throw new InvalidOperationException("thrown on purpose"); });
            UnityServerScheduler.Register(ServerPriority.Normal, () => { ran.Add("normal 2"); UnityServerScheduler.Unregister(ServerPriority.Low, low); });
            try
            {
                Player.RunFrame();
                Player.RunFrame();
            }
            finally
            {
                Player.Quit();
            }
            // Each frame runs Highest, then the two Normal actions in the order they were
            // registered, and the throw from Highest does not stop the rest. Low never runs,
            // because normal 2 unregisters it before Low's turn in the first frame.
            Assert.Equal(new[] { "highest", "normal 1", "normal 2", "highest", "normal 1", "normal 2" }, ran);
        }

        [Fact]
        public void HubGivesEachClientAnAddressAndHandsItToItsServerOnce()
        {
            MainThread.Configure(3000, 1000, "hubhost:9000");
            CentralHubHandler hub = new CentralHubHandler();
            // A client that joins with no address of its own gets typeName_processId, so 42 gives
            // CHAT_42, along with the client timeout passed to Configure.
            ConnectionConfig joined = hub.GetMulticastConnectionConfig("SERVER", "CHAT", false, 42, null, null);
            Assert.Equal("CHAT_42", joined.Address);
            Assert.Equal(1000, joined.ClientTimeout);
            Assert.Equal("MINE", hub.GetMulticastConnectionConfig("SERVER", "CHAT", false, 43, null, "MINE").Address);

            // Servers then ask for a waiting client. An unknown main address gets null, while
            // SERVER gets the joined configs one at a time: first the same object, then the MINE
            // one, then null once both are handed out.
            Assert.Null(hub.GetMulticastConnectionConfig("ELSEWHERE", "CHAT", true, 1, null, null));
            Assert.Same(joined, hub.GetMulticastConnectionConfig("SERVER", "CHAT", true, 1, null, null));
            Assert.Equal("MINE", hub.GetMulticastConnectionConfig("SERVER", "CHAT", true, 1, null, null).Address);
            Assert.Null(hub.GetMulticastConnectionConfig("SERVER", "CHAT", true, 1, null, null));

            // Over sockets the address is built on the hub's host instead.
            CentralConnectionConfig.config.TransportType = TransportType.Socket;
            Assert.StartsWith("hubhost:", hub.GetMulticastConnectionConfig("SERVER", "CHAT", false, 42, null, null).Address);
        }
    }
}
