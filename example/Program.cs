/*
 * Runs the library's three parts in turn against real devices. First it connects to a light
 * controller over TCP, switches a way on, reads the serial number, switches the way off and
 * disconnects. Then it opens a serial port and installs and polls a tunnel terminal. Last it
 * starts the TCP server and prints what arrives until Enter is pressed. Each result and each
 * raised event is written to the console.
 */
using System;
using System.Threading;
using LightContrl.Rs232Comm;
using LightContrl.TcpComm;

namespace LightContrl.Example
{
    /// <summary>
    /// A caller's part: the light controller over TCP, the lamp terminal on the serial line, then
    /// the TcpServer of App.config's tcpserverip and tcpport until Enter.
    /// Arguments: controller host, controller port, device address, serial port path.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Set by the serial callback, which OpenPort raises both on success and on failure, so
        /// Main can wait for the open to be reported before it sends.
        /// </summary>
        private static ManualResetEventSlim opened = new ManualResetEventSlim();

        static void Main(string[] args)
        {
            string host = args[0];
            int port = int.Parse(args[1]);
            string address = args[2];
            string portName = args[3];
            // One error text is passed by ref to every call that takes one, so it holds whatever
            // the last such call wrote.
            string wronginfo = string.Empty;

            MainControl control = new MainControl();
            control.retrunInfo += new MainControl.RetrunInfo(Control_retrunInfo);
            Console.WriteLine("Connect: " + control.Connect(host, port, 1000));
            Console.WriteLine("LED_ON: " + control.LED_ON(host, address, ref wronginfo, "3", "1", "7"));
            Console.WriteLine("Get_SN: " + control.Get_SN(host, address));
            Console.WriteLine("LED_OFF: " + control.LED_OFF(host, address, ref wronginfo, "1"));
            Console.WriteLine("DisConnect: " + control.DisConnect(host, port));

            SeriaPort_Common serial = new SeriaPort_Common();
            serial.SeriaCallback += new SeriaPort_Common.SeriaStateInfo(Serial_SeriaCallback);
            serial.OpenPort(portName);
            // Returns after 5 s even if no callback came; the tunnel calls then run anyway and
            // print their own result.
            opened.Wait(5000);
            Console.WriteLine("Tunnel_Install: " + serial.ModbusComunication_Tunnel_Install(1, 4660));
            Console.WriteLine("Tunnel_Polling: " + serial.ModbusComunication_Tunnel_Polling(1, 0x01));
            Console.WriteLine("ClosePort: " + serial.ClosePort());

            TcpServer server = new TcpServer();
            server.TcpRecInfo += new TcpServer.delegateRun(Server_TcpRecInfo);
            // BeginListen reads its address and port from App.config; on failure it gives false
            // and fills wronginfo with the reason.
            Console.WriteLine("BeginListen: " + server.BeginListen(ref wronginfo) + " " + wronginfo);
            // Holds Main here so the server keeps printing received messages until Enter.
            Console.ReadLine();
        }

        private static void Control_retrunInfo(string ipAddress, string state, string info)
        {
            Console.WriteLine("retrunInfo: " + ipAddress + " " + state + " " + info);
        }

        private static void Serial_SeriaCallback(string info)
        {
            Console.WriteLine("SeriaCallback: " + info);
            opened.Set();
        }

        private static void Server_TcpRecInfo(string ip, string recinfo)
        {
            Console.WriteLine("TcpRecInfo: " + ip + " " + recinfo);
        }
    }
}
