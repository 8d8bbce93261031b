using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LightContrl.Tests
{
    /// <summary>
    /// A stand-in of stubs/ run as a process, with the lines it prints.
    /// </summary>
    public sealed class Stand : IDisposable
    {
        private readonly Process process;
        private readonly BlockingCollection<string> lines = new BlockingCollection<string>();
        public string Host;
        public int Port;
        public string PtyPath;

        static Stand()
        {
            // The serial replies come through DataReceived on the thread pool while the caller
            // waits its 50 ms; under dotnet test the pool's minimum threads are held by the test
            // and the test host, so more are kept ready.
            ThreadPool.SetMinThreads(8, 8);
        }

        private Stand(string script, params string[] args)
        {
            ProcessStartInfo info = new ProcessStartInfo("python3") { RedirectStandardOutput = true };
            string dir = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            }
            info.ArgumentList.Add(Path.Combine(dir, "stubs", script));
            foreach (string arg in args)
            {
                info.ArgumentList.Add(arg);
            }
            process = Process.Start(info);
            // A thread of its own, so that no thread of the pool waits on the pipe.
            new Thread(() =>
            {
                string line;
                while ((line = process.StandardOutput.ReadLine()) != null)
                {
                    lines.Add(line);
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// stubs/controller.py on a free port of host, once it accepts connections.
        /// </summary>
        public static Stand Controller(string host, string sn = "SN-0001")
        {
            int port = FreePort(host);
            Stand stand = new Stand("controller.py", host, port.ToString(), sn) { Host = host, Port = port };
            for (int tries = 0; ; tries++)
            {
                try
                {
                    new System.Net.Sockets.TcpClient(host, stand.Port).Dispose();
                    return stand;
                }
                catch (SocketException) when (tries < 200)
                {
                    Thread.Sleep(25);
                }
            }
        }

        /// <summary>
        /// stubs/serial_device.py, with the path of its pty.
        /// </summary>
        public static Stand Device()
        {
            Stand stand = new Stand("serial_device.py");
            stand.PtyPath = stand.Line();
            return stand;
        }

        public static int FreePort(string host)
        {
            TcpListener listener = new TcpListener(IPAddress.Parse(host), 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// The next line the stand-in prints.
        /// </summary>
        public string Line()
        {
            Assert.True(lines.TryTake(out string line, 10000), "the stand-in printed nothing");
            return line;
        }

        /// <summary>
        /// The next frame that the controller stand-in reads, heartbeats passed over.
        /// </summary>
        public string Frame()
        {
            string line;
            while ((line = Line()) == Host + " EPOST")
            {
            }
            Assert.StartsWith(Host + " ", line);
            return line.Substring(Host.Length + 1);
        }

        public void Signal(string name)
        {
            Process.Start("kill", "-" + name + " " + process.Id).WaitForExit();
        }

        public void Dispose()
        {
            process.Kill();
            process.Dispose();
        }
    }
}
