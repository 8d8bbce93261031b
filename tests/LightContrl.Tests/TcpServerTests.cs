/*
 * Starts TcpServer on a port written into the test host's App.config and checks it with a plain
 * TcpClient. Messages are handed to TcpRecInfo with the client's endpoint, and a client that stops
 * sending gets its socket closed. A port that is already taken makes BeginListen fail. Each test
 * picks a new port because the servers of earlier tests are never stopped.
 */
using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.Text;
using LightContrl.TcpComm;
using Xunit;

namespace LightContrl.Tests
{
    public class TcpServerTests
    {
        /// <summary>
        /// App.config names 127.0.0.1 and a port; each test points tcpport at a free port.
        /// </summary>
        private static int UseFreePort()
        {
            int port = Stand.FreePort("127.0.0.1");
            // Opens the config file of the running test host.
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.AppSettings.Settings["tcpport"].Value = port.ToString();
            config.Save();
            // Without the refresh, AppSettings would keep giving the cached old port.
            ConfigurationManager.RefreshSection("appSettings");
            return port;
        }

        [Fact]
        public void BeginListen_hands_on_each_message_with_the_clients_endpoint()
        {
            int port = UseFreePort();
            TcpServer server = new TcpServer();
            BlockingCollection<string> received = new BlockingCollection<string>();
            server.TcpRecInfo += (ip, recinfo) => received.Add(ip + " " + recinfo);
            string wronginfo = string.Empty;
            Assert.True(server.BeginListen(ref wronginfo));

            using (System.Net.Sockets.TcpClient client = new System.Net.Sockets.TcpClient("127.0.0.1", port))
            {
                // Sent as UTF-8; the text arrives unchanged, so the server decodes it the same
                // way.
                client.GetStream().Write(Encoding.UTF8.GetBytes("拣货 7"));
                Assert.True(received.TryTake(out string message, 10000));
                int clientPort = ((System.Net.IPEndPoint)client.Client.LocalEndPoint).Port;
                // The endpoint is the client's address and local port, joined with a colon.
                Assert.Equal("127.0.0.1:" + clientPort + " 拣货 7", message);

                // A client that closes its side has its socket closed by the server.
                client.Client.Shutdown(System.Net.Sockets.SocketShutdown.Send);
                // With a timeout, a server that never closes fails the test after 10 s instead of
                // hanging it.
                client.Client.ReceiveTimeout = 10000;
                // Receive gives 0 once the server has closed its side.
                Assert.Equal(0, client.Client.Receive(new byte[1]));
            }
        }

        [Fact]
        public void A_message_with_no_TcpRecInfo_subscriber_is_dropped_and_its_client_still_served()
        {
            int port = UseFreePort();
            string wronginfo = string.Empty;
            Assert.True(new TcpServer().BeginListen(ref wronginfo));

            using (System.Net.Sockets.TcpClient client = new System.Net.Sockets.TcpClient("127.0.0.1", port))
            {
                client.GetStream().Write(Encoding.UTF8.GetBytes("hello"));
                client.Client.Shutdown(System.Net.Sockets.SocketShutdown.Send);
                client.Client.ReceiveTimeout = 10000;
                // With no subscriber the message is dropped, and the server still closes the
                // socket once the client stops sending.
                Assert.Equal(0, client.Client.Receive(new byte[1]));
            }
        }

        [Fact]
        public void A_second_BeginListen_on_the_same_port_gives_false_and_the_reason()
        {
            UseFreePort();
            string wronginfo = string.Empty;
            Assert.True(new TcpServer().BeginListen(ref wronginfo));

            Assert.False(new TcpServer().BeginListen(ref wronginfo));
            // wronginfo carries a fixed Chinese prefix followed by the reason.
            Assert.StartsWith("异常：", wronginfo);
        }
    }
}
