/*
 * Runs a Python FTP server on a free loopback port, serving a new temporary ROOT folder. It then
 * runs the built FTP.dll as a child process and returns what it printed. The constructor must
 * finish first: it creates ROOT, picks the port, starts the server and waits until it accepts
 * connections. Run can then be called any number of times. Dispose stops the server and deletes
 * ROOT with everything the tests wrote.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace FTP.Tests
{
    /// <summary>
    /// Starts the stand-in controller FTP server (stubs/plc_ftp_server.py) on a free loopback port
    /// with a fresh temporary ROOT, and runs the built program against it as users do.
    /// </summary>
    public class PlcServer : IDisposable
    {
        public const string User = "plc";
        public const string Password = "secret";

        private readonly Process _server;

        public PlcServer()
        {
            Root = Path.Combine(Path.GetTempPath(), "plc-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            // Binding to port 0 lets the OS choose a free port. The listener is stopped right away
            // so the server process can bind that port instead.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            string script;
            // The script is searched for in each parent folder, starting from the test output
            // folder.
            while (!File.Exists(script = Path.Combine(dir.FullName, "stubs", "plc_ftp_server.py")))
                dir = dir.Parent;
            var start = new ProcessStartInfo("/usr/bin/python3") { RedirectStandardError = true };
            foreach (var arg in new[] { script, Root, Port.ToString(), User, Password })
                start.ArgumentList.Add(arg);
            _server = Process.Start(start);
            // Standard error is read in the background so a full pipe cannot block the server.
            _server.BeginErrorReadLine();

            // The server is polled about every 100 ms until a TCP connect succeeds. After 100
            // failed tries, or once the server has exited, the filter no longer matches and the
            // SocketException fails the constructor.
            for (var i = 0; ; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", Port))
                        break;
                }
                catch (SocketException) when (i < 100 && !_server.HasExited)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public string Root { get; }
        public int Port { get; }
        public string Host => "127.0.0.1:" + Port;

        /// <summary>ROOT/2:/www/user, the folder the controller names 2:\www\user.</summary>
        public string UserFolder => Path.Combine(Root, "2:", "www", "user");

        /// <summary>Runs `dotnet FTP.dll args` and returns what it printed.</summary>
        public string Run(params string[] args)
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "FTP.dll"));
            foreach (var arg in args)
                start.ArgumentList.Add(arg);
            using (var program = Process.Start(start))
            {
                // All output is read before WaitForExit so a full stdout pipe cannot leave both
                // processes waiting. Trim removes the trailing newline.
                var output = program.StandardOutput.ReadToEnd();
                program.WaitForExit();
                return output.Trim();
            }
        }

        public void Dispose()
        {
            // The server is killed and waited for before ROOT is deleted, so it no longer serves
            // the folder when it is removed.
            _server.Kill();
            _server.WaitForExit();
            Directory.Delete(Root, true);
        }
    }
}
