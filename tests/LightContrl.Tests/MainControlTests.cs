/*
 * Checks MainControl against a Python controller process that prints one line for each frame it
 * reads, prefixed with its host. Most tests share one connection through the ConnectedController
 * class fixture and read the next frame with Stand.Frame, which skips heartbeat lines. Where
 * refused calls are followed straight by an accepted one, a matching frame also shows that the
 * refused calls sent nothing. Other tests build their own MainControl against a second address, a
 * port where nothing listens, or a listener that resets the link at once.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace LightContrl.Tests
{
    /// <summary>
    /// One controller stand-in and one MainControl connected to it, shared by the command tests.
    /// </summary>
    public sealed class ConnectedController : IDisposable
    {
        public readonly Stand Controller = Stand.Controller("127.0.0.1");
        public readonly MainControl Control = new MainControl();

        public ConnectedController()
        {
            // 2000 is Connect's timeout; if this fails, every test of the class fails before any
            // command is sent.
            Assert.True(Control.Connect(Controller.Host, Controller.Port, 2000));
        }

        public void Dispose()
        {
            // Disconnects before the process is killed, so the client closes its side first.
            Control.DisConnect(Controller.Host, Controller.Port);
            Controller.Dispose();
        }
    }

    public class MainControlTests : IClassFixture<ConnectedController>
    {
        /// <summary>
        /// Device address put at the front of every frame, as each expected frame starting with
        /// 19020 shows.
        /// </summary>
        private const string Address = "19020";
        private readonly Stand controller;
        private readonly MainControl control;
        private readonly string ip;
        /// <summary>
        /// xUnit makes a new instance for each test, so this error text starts empty in every test.
        /// </summary>
        private string wronginfo = string.Empty;

        public MainControlTests(ConnectedController connected)
        {
            controller = connected.Controller;
            control = connected.Control;
            ip = controller.Host;
        }

        /// <summary>
        /// A controller on 127.0.0.1 that resets the link as soon as it accepts it; gives its port.
        /// </summary>
        private static int DroppingController()
        {
            // Port 0 lets the system pick a free port, which is read back on return.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                Socket link = listener.AcceptSocket();
                // Linger on with a zero timeout makes Close reset the link instead of closing it
                // in order, so the client's next send fails.
                link.LingerState = new LingerOption(true, 0);
                link.Close();
                // Only the first connection is accepted; later connects to this port are refused.
                listener.Stop();
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        [Fact]
        public void Connect_opens_one_connection_an_address_each_with_its_heartbeat_and_DisConnect_closes_it()
        {
            using (Stand first = Stand.Controller("127.0.0.1"))
            using (Stand second = Stand.Controller("127.0.0.2"))
            {
                MainControl mc = new MainControl();
                Assert.True(mc.Connect(first.Host, first.Port, 2000));
                Assert.True(mc.Connect(second.Host, second.Port, 2000));
                // Each Connect makes the controller print a heartbeat line with its own host,
                // showing that the two connections are separate.
                Assert.Equal("127.0.0.1 EPOST", first.Line());
                Assert.Equal("127.0.0.2 EPOST", second.Line());
                // A second Connect to an address that is already connected is refused.
                Assert.False(mc.Connect(first.Host, first.Port, 2000));

                Assert.True(mc.DisConnect(second.Host, second.Port));
                // The link is already gone, so a second DisConnect gives false.
                Assert.False(mc.DisConnect(second.Host, second.Port));
                Assert.True(mc.CheckState(first.Host, Address));
                Assert.Equal("19020!0B3", first.Frame());
                Assert.True(mc.DisConnect(first.Host, first.Port));
            }
        }

        [Fact]
        public void Connect_where_nothing_listens_gives_false_and_raises_the_reason()
        {
            MainControl mc = new MainControl();
            List<string[]> events = new List<string[]>();
            mc.retrunInfo += (ipAddress, state, info) => events.Add(new[] { ipAddress, state, info });

            // FreePort releases the port it found, so nothing listens there and the connection is
            // refused.
            Assert.False(mc.Connect("127.0.0.1", Stand.FreePort("127.0.0.1"), 2000));

            string[] raised = Assert.Single(events);
            Assert.Equal("127.0.0.1", raised[0]);
            Assert.Equal("-1", raised[1]);
            // The event carries the address, state -1 and the socket's error text, which contains
            // refused.
            Assert.Contains("refused", raised[2]);
        }

        [Fact]
        public void A_heartbeat_on_a_link_the_controller_dropped_raises_retrunInfo()
        {
            MainControl mc = new MainControl();
            BlockingCollection<string> events = new BlockingCollection<string>();
            mc.retrunInfo += (ipAddress, state, info) => events.Add(ipAddress + " " + state);
            int port = DroppingController();

            // Connect still succeeds, because the listener accepts before it resets.
            Assert.True(mc.Connect("127.0.0.1", port, 2000));

            // Waits up to 10 s for a heartbeat on the reset link to fail and raise the event.
            Assert.True(events.TryTake(out string raised, 10000));
            Assert.Equal("127.0.0.1 -1", raised);
            mc.DisConnect("127.0.0.1", port);
        }

        [Fact]
        public void LED_ON_lights_a_way()
        {
            Assert.True(control.LED_ON(ip, Address, ref wronginfo, "3", "10", "7"));
            Assert.Equal("19020$0ML30A73C", controller.Frame());
        }

        [Fact]
        public void LED_OFF_puts_a_way_out()
        {
            // The way number 10 appears in the frame as hex 0A.
            Assert.True(control.LED_OFF(ip, Address, ref wronginfo, "10"));
            Assert.Equal("19020%0ML0AA5", controller.Frame());
        }

        [Fact]
        public void LED_By_One_sends_the_four_ways_of_a_LightType()
        {
            LightType lightType = new LightType
            {
                X1Nu = 1, X1BeganNu = 0, X1EndNu = 16, X1lightColor = 1,
                Y1Nu = 2, Y1BeganNu = 1, Y1EndNu = 255, Y1lightColor = 2,
                X2Nu = 3, X2lightColor = 4,
                Y2Nu = 10, Y2BeganNu = 300, Y2EndNu = 3071, Y2lightColor = 7,
            };
            Assert.True(control.LED_By_One(ip, Address, lightType, ref wronginfo));
            Assert.Equal("19020j ML0010000101020010FF20300000140A12CBFF749", controller.Frame());
        }

        [Fact]
        public void LED_By_light_sends_each_point()
        {
            List<LightOneType> points = new List<LightOneType>
            {
                new LightOneType { WayNu = 1, LightNu = "1,300", LightColor = "1", Brightness = "15" },
                new LightOneType { WayNu = 169, LightNu = "3071", LightColor = "7" },
            };
            Assert.True(control.LED_By_light(ip, Address, points, ref wronginfo));
            // The @ string keeps each \x0a as four plain characters, matching the controller's
            // line exactly as printed.
            Assert.Equal(@"19020j ML1010001012C1F0002\x0aA90BFF790001\x0aC2", controller.Frame());
        }

        [Fact]
        public void LED_By_light_refuses_more_than_900_points_and_a_LightNu_of_other_than_digits_and_commas()
        {
            // 900 numbers, 0 to 899, joined by commas.
            string points900 = string.Join(",", Enumerable.Range(0, 900));
            List<LightOneType> tooMany = new List<LightOneType>
            {
                new LightOneType { LightNu = points900 },
                new LightOneType { LightNu = "900" },
            };
            // The two points add up to 901, one past the limit, so the call is refused.
            Assert.False(control.LED_By_light(ip, Address, tooMany, ref wronginfo));
            // A letter in LightNu is refused even when there is only one point.
            Assert.False(control.LED_By_light(ip, Address, new List<LightOneType> { new LightOneType { LightNu = "1,A" } }, ref wronginfo));
            Assert.True(control.LED_By_light(ip, Address, new List<LightOneType> { new LightOneType { LightNu = points900 } }, ref wronginfo));
            // Exactly 900 points pass, and because the two refused calls sent nothing, this is the
            // next frame.
            Assert.StartsWith("19020j ML1000000", controller.Frame());
        }

        [Fact]
        public void LED_By_Paragraph_sends_each_segment_and_their_count()
        {
            List<LightParagraph> segments = new List<LightParagraph>
            {
                new LightParagraph { WayNu = 16, LightBeganNu = "1", LightEndNu = "17", LightColor = "2", Brightness = "3" },
            };
            Assert.True(control.LED_By_Paragraph(ip, Address, segments, ref wronginfo));
            Assert.Equal("19020j ML21000010011230001A5", controller.Frame());
        }

        [Fact]
        public void LED_Config_sends_the_panel_and_refuses_3000_LEDs_or_more_than_18_strips()
        {
            // Neither refused call sends a frame, so Frame below reads the third call's.
            Assert.False(control.LED_Config(ip, Address, 10, 200, 8, 125, ref wronginfo));
            Assert.False(control.LED_Config(ip, Address, 10, 10, 9, 10, ref wronginfo));
            Assert.True(control.LED_Config(ip, Address, 10, 200, 8, 120, ref wronginfo));
            Assert.Equal("19020& ML00A0C808078D2", controller.Frame());
        }

        [Fact]
        public void LED_Way_Config_sends_the_ways_and_refuses_past_3000_LEDs_or_18_ways()
        {
            // 3001 is one past the 3000 LEDs allowed, and 19 is one past the 18 ways.
            Assert.False(control.LED_Way_Config(ip, Address, 1, 3001, ref wronginfo));
            Assert.False(control.LED_Way_Config(ip, Address, 19, 10, ref wronginfo));
            Assert.True(control.LED_Way_Config(ip, Address, 10, 300, ref wronginfo));
            // 10 and 300 appear in the frame as hex 0A and 012C.
            Assert.Equal("19020& ML10A012CAD", controller.Frame());
        }

        [Fact]
        public void Light_OFFON_switches_one_way()
        {
            Assert.True(control.Light_OFFON(ip, Address, "1", "10", ref wronginfo));
            Assert.Equal("19020J 0A1F8", controller.Frame());
        }

        [Fact]
        public void Get_SN_reads_the_controllers_answer()
        {
            // SN-0001 is the serial number that Stand.Controller gives the controller process by
            // default.
            Assert.Equal("SN-0001", control.Get_SN(ip, Address));
            Assert.Equal("19020<0MLFF", controller.Frame());
        }

        [Fact]
        public void CheckState_confirms_that_the_controller_answers()
        {
            Assert.True(control.CheckState(ip, Address));
            Assert.Equal("19020!0B3", controller.Frame());

            MainControl mc = new MainControl();
            // The shared fixture is left alone; a separate MainControl is pointed at a link that
            // resets at once.
            int port = DroppingController();
            Assert.True(mc.Connect("127.0.0.1", port, 2000));
            // Connect succeeded, but the controller no longer answers, so CheckState gives false.
            Assert.False(mc.CheckState("127.0.0.1", Address));
            mc.DisConnect("127.0.0.1", port);
        }

        [Fact]
        public void Every_call_on_an_address_not_connected_gives_false_and_wrong_ipaddress()
        {
            MainControl mc = new MainControl();
            List<string> events = new List<string>();
            mc.retrunInfo += (ipAddress, state, info) => events.Add(ipAddress + " " + state + " " + info);
            string other = "127.0.0.9";

            // Each of these eight calls gives false or an empty string and raises retrunInfo with
            // -1 and wrong ipaddress.
            Assert.False(mc.LED_ON(other, Address, ref wronginfo));
            Assert.False(mc.LED_OFF(other, Address, ref wronginfo));
            Assert.False(mc.LED_By_One(other, Address, new LightType(), ref wronginfo));
            Assert.False(mc.LED_By_light(other, Address, new List<LightOneType>(), ref wronginfo));
            Assert.False(mc.LED_By_Paragraph(other, Address, new List<LightParagraph>(), ref wronginfo));
            Assert.False(mc.LED_Config(other, Address, 1, 1, 1, 1, ref wronginfo));
            Assert.False(mc.LED_Way_Config(other, Address, 1, 1, ref wronginfo));
            Assert.Equal(string.Empty, mc.Get_SN(other, Address));
            // Eight events in order, one for each call above.
            Assert.Equal(Enumerable.Repeat("127.0.0.9 -1 wrong ipaddress", 8), events);

            // These three also give false but raise nothing, so the count stays at eight.
            Assert.False(mc.Light_OFFON(other, Address, "1", "1", ref wronginfo));
            Assert.False(mc.CheckState(other, Address));
            Assert.False(mc.DisConnect(other, 0));
            Assert.Equal(8, events.Count);
        }
    }
}
