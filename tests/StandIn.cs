using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace NoecoBridge.Tests
{
    /// <summary>Runs the application server stand-in (stubs/AppServer) with mono on a port of this machine.</summary>
    public sealed class StandIn : IDisposable
    {
        public const string User = "ana", Password = "secreto";
        /// <summary>
        /// The port is chosen once, so Start after Dispose listens on the same port.
        /// </summary>
        public readonly string Port = FreePort();
        Process process;

        public StandIn() { Start(); }

        /// <summary>
        /// The port is free only when this method returns, and another process may take it before
        /// it is used.
        /// </summary>
        public static string FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port.ToString();
        }

        public void Start()
        {
            string root = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "stubs"))) root = Path.GetDirectoryName(root);
            string exe = Path.Combine(root, "stubs/AppServer/bin/Debug/net48/AppServer.exe");
            process = Process.Start(new ProcessStartInfo("mono", $"{exe} {Port} {User} {Password}")
                { RedirectStandardInput = true, RedirectStandardOutput = true });
            // Waits for the listening line, so no test connects before the host is open.
            process.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }
}
