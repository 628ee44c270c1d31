using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace Dalrania.Tests
{
    /// <summary>
    /// Points Mono's registry and the home folder at a temporary folder, and the web proxy at the
    /// web stand-in, before a test touches any of them; call Sandbox.Ensure() first.
    /// </summary>
    public static class Sandbox
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "dalrania-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly string RepositoryRoot = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(Sandbox).Assembly.Location), "..", "..", "..", ".."));
        public static readonly string WebData = Path.Combine(Root, "web");
        private static readonly StringBuilder _webLog = new StringBuilder();
        private static Process _web;
        private static int _port;

        static Sandbox()
        {
            Directory.CreateDirectory(Root);
            System.Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
            System.Environment.SetEnvironmentVariable("HOME", Root);
            System.Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(Root, "log"));
            CopyFolder(Path.Combine(RepositoryRoot, "stubs", "WebServer", "data"), WebData);
            StartWeb();
        }

        public static string Ensure()
        { return Root; }

        public static string NewFolder()
        {
            string folder = Path.Combine(Root, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>The service's event log: every entry written so far.</summary>
        public static string ServiceLog
        {
            get
            {
                string folder = Path.Combine(Root, "log");
                StringBuilder log = new StringBuilder();
                if (Directory.Exists(folder))
                    foreach (string file in Directory.GetFiles(folder, "*.log", SearchOption.AllDirectories))
                        log.AppendLine(File.ReadAllText(file).Replace("\0", ""));
                return log.ToString();
            }
        }

        /// <summary>What the web stand-in logged: one line a request.</summary>
        public static string WebLog
        {
            get { lock (_webLog) return _webLog.ToString(); }
        }

        /// <summary>Starts the web stand-in, on a free port, over a copy of its data that tests may change.</summary>
        public static void StartWeb()
        {
            if (_port == 0)
            {
                TcpListener free = new TcpListener(IPAddress.Loopback, 0);
                free.Start();
                _port = ((IPEndPoint)free.LocalEndpoint).Port;
                free.Stop();
                System.Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + _port + "/");
                AppDomain.CurrentDomain.ProcessExit += (sender, e) => StopWeb();
            }
            int port = _port;
            int started = Regex.Matches(WebLog, "LISTENING").Count;
            Process web = _web = Process.Start(new ProcessStartInfo("python3", string.Format("\"{0}\" --port {1} --data \"{2}\"",
                Path.Combine(RepositoryRoot, "stubs", "WebServer", "webserver.py"), port, WebData))
            { UseShellExecute = false, RedirectStandardOutput = true });
            // Read on a thread of its own: Mono's asynchronous reads wait for a thread-pool
            // thread, which the service's and the add-in's work can hold for many seconds.
            new System.Threading.Thread(() => { string line; while ((line = web.StandardOutput.ReadLine()) != null) lock (_webLog) _webLog.AppendLine(line); }) { IsBackground = true }.Start();
            for (int i = 0; i < 100 && Regex.Matches(WebLog, "LISTENING").Count == started; i++)
                System.Threading.Thread.Sleep(50);
        }

        /// <summary>Stops the web stand-in, as when its server is down.</summary>
        public static void StopWeb()
        {
            if (_web != null && !_web.HasExited) { _web.Kill(); _web.WaitForExit(); }
        }

        public static void CopyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
            foreach (string folder in Directory.GetDirectories(from))
                CopyFolder(folder, Path.Combine(to, Path.GetFileName(folder)));
        }
    }
}
