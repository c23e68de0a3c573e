/*
 * Starts the stub back end as a child dotnet process for one test, on two loopback ports found at
 * run time, over a private temp copy of the repository's sample data. The constructor returns only
 * once the HTTP port accepts a TCP connection, so a test can send requests right away. Get and
 * Post route through that port as an HTTP proxy. Dispose kills the process tree.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ixnolor.Tests
{
    // The back end stand-in on a free loopback port, over a copy of its sample data.
    public sealed class Server : IDisposable
    {
        public readonly string Url;
        public readonly string HttpsUrl;
        public readonly string DataDir;
        private readonly Process m_process;

        public static string RepoDir
        {
            get
            {
                // Climbs from the test binaries' folder one parent at a time and returns the first
                // folder that holds README.md, used as the repository root.
                string s = AppContext.BaseDirectory;
                while (!File.Exists(Path.Combine(s, "README.md"))) s = Path.GetDirectoryName(s);
                return s;
            }
        }

        public Server()
        {
            // FreePort closes its listener before returning, so the server can bind both ports
            // itself.
            int iPort = FreePort();
            int iHttpsPort = FreePort();
            Url = "http://127.0.0.1:" + iPort;
            HttpsUrl = "http://127.0.0.1:" + iHttpsPort;

            // A new GUID per instance gives each server its own data folder.
            DataDir = Path.Combine(Path.GetTempPath(), "ixnolor-server-" + Guid.NewGuid().ToString("N"));
            Copy(Path.Combine(RepoDir, "stubs", "Server", "data"), DataDir);

            string sDll = Path.Combine(RepoDir, "stubs", "Server", "bin", "Debug", "net10.0", "ixnolor.Server.dll");
            // The HTTP address goes to --urls, the second port to --tunnel and the copied folder
            // to --data; the paths are quoted so spaces in them survive.
            ProcessStartInfo psi = new ProcessStartInfo("dotnet", "\"" + sDll + "\" --urls " + Url + " --tunnel " + iHttpsPort + " --data \"" + DataDir + "\"")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            m_process = Process.Start(psi);
            m_process.OutputDataReceived += (s, e) => { };
            // Both streams are redirected, and reading them asynchronously keeps a full pipe from
            // stalling the child.
            m_process.BeginOutputReadLine();
            m_process.BeginErrorReadLine();
            // Polls up to 200 times, 50 ms apart, so about ten seconds, and returns at the first
            // accepted connection.
            for (int i = 0; i < 200; i++)
            {
                try
                {
                    using (TcpClient c = new TcpClient("127.0.0.1", iPort)) return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(50);
                }
            }
            throw new Exception("the server did not start");
        }

        private static int FreePort()
        {
            // Port 0 lets the OS pick an unused loopback port.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int iPort = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return iPort;
        }

        public string Get(string sUrl)
        {
            // With Url as the proxy, the request for sUrl goes to the stub whatever host it names.
            WebClient wc = new WebClient { Proxy = new WebProxy(Url) };
            return wc.DownloadString(sUrl);
        }

        public string Post(string sUrl, string sBody = "")
        {
            WebClient wc = new WebClient { Proxy = new WebProxy(Url) };
            wc.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
            return wc.UploadString(sUrl, sBody);
        }

        private static void Copy(string sFrom, string sTo)
        {
            Directory.CreateDirectory(sTo);
            foreach (string f in Directory.GetFiles(sFrom)) File.Copy(f, Path.Combine(sTo, Path.GetFileName(f)));
            foreach (string d in Directory.GetDirectories(sFrom))
            {
                // Folders named state are skipped at every level, so the copy starts without one;
                // tests later read the server's state/registrations.json.
                if (Path.GetFileName(d) != "state") Copy(d, Path.Combine(sTo, Path.GetFileName(d)));
            }
        }

        public void Dispose()
        {
            // Kill(true) ends the whole process tree; any exception is swallowed, so Dispose still
            // returns if the process has already exited.
            try { m_process.Kill(true); } catch (Exception) { }
        }
    }
}
