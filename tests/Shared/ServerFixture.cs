/*
 * Runs a copy of the built server in a fresh temp folder so tests never touch the build output.
 * The constructor copies the folder, picks free ports, rewrites the port and database settings in
 * the copied config files, creates the data folder and then starts the process. Start and Stop
 * share the process field, so Restart and Dispose rely on Start having run; Stop asks the server
 * to exit through standard input and kills it after twenty seconds.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;

namespace Melnotro.Tests
{
    /// <summary>
    /// Runs the built program (out/LocalWebServer.exe with its Host folder) from a copy in a temp
    /// folder, on a free port, with the data folder of LocalVault.ini in that temp folder.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        /// <summary>
        /// A new GUID per fixture keeps parallel fixtures from sharing a folder.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "melnotro-test-" + Guid.NewGuid().ToString("N"));
        public string HostPath { get { return Path.Combine(Root, "Host"); } }
        public string DataPath { get { return Path.Combine(Root, "Data"); } }
        public int Port { get; private set; }
        /// <summary>Where the search plug-in looks for the event server (nothing listens unless a test starts one)</summary>
        public int EdsPort { get; private set; }
        private Process process;

        public ServerFixture() : this("out")
        {
        }

        // folder: what to run, relative to the source root (e.g. "out/example")
        protected ServerFixture(string folder)
        {
            Copy(Path.Combine(SourceRoot(), folder), Root);
            Port = FreePort();
            string config = Path.Combine(Root, "LocalWebServer.exe.config");
            // Rewrites a setting such as key="port" value="8085" to the free port chosen above.
            File.WriteAllText(config, Regex.Replace(File.ReadAllText(config), "key=\"port\" value=\"\\d+\"", "key=\"port\" value=\"" + Port + "\""));
            string ini = Path.Combine(HostPath, "LocalVault.ini");
            // (?m) lets ^ and $ match each line, so only the DatabaseFile line is replaced.
            string text = Regex.Replace(File.ReadAllText(ini), "(?m)^DatabaseFile=.*$", "DatabaseFile=" + Path.Combine(DataPath, "LocalVault.fdb"));
            // Addresses naming port 8085 are pointed at the chosen port so the host calls this
            // copy of the server.
            File.WriteAllText(ini, text.Replace("127.0.0.1:8085", "127.0.0.1:" + Port).Replace("localhost:8085", "localhost:" + Port));
            EdsPort = FreePort();
            string web = Path.Combine(HostPath, "web.config");
            File.WriteAllText(web, File.ReadAllText(web).Replace("localhost:8087", "localhost:" + EdsPort));
            Directory.CreateDirectory(DataPath);
            Start();
        }

        public static string SourceRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binaries until the folder holding Directory.Build.props is
            // found.
            while (!File.Exists(Path.Combine(dir, "Directory.Build.props")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir;
        }

        public string Url(string path)
        {
            // Leading slashes are dropped, so "/x" and "x" give the same URL.
            return string.Format("http://127.0.0.1:{0}/{1}", Port, path.TrimStart('/'));
        }

        public void Start()
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "LocalWebServer.exe") { WorkingDirectory = Root, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            process = Process.Start(info);
            // Blocks until the server writes its first output line, which serves as the ready
            // signal.
            process.StandardOutput.ReadLine();
        }

        public void Stop()
        {
            if (process.HasExited)
                return;
            // An empty line on standard input is the stop request.
            process.StandardInput.WriteLine();
            if (!process.WaitForExit(20000))
                process.Kill();
        }

        public void Restart()
        {
            Stop();
            Start();
        }

        public virtual void Dispose()
        {
            Stop();
            // Cleanup failures are ignored so disposal itself does not fail.
            try { Directory.Delete(Root, true); } catch { }
        }

        private static int FreePort()
        {
            // Port 0 lets the OS choose a free port; the listener is stopped so the server can
            // bind it.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string f in Directory.GetFiles(from))
                File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
            foreach (string d in Directory.GetDirectories(from))
                Copy(d, Path.Combine(to, Path.GetFileName(d)));
        }
    }
}
