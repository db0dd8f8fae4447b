/*
 * Tests that run HttpDownloader, IOUtilities.IsFileExist and TelrevexCredentialCache against
 * servers the tests start on loopback ports. Serve answers one request through an HttpListener.
 * Answer is a raw TCP server that counts requests and sends a fixed status line. The proxy test
 * runs its own TCP proxy. HttpDownloader.Instance and the two credential objects are static and
 * shared across tests, so tests that change them reset them in finally blocks: the downloader by
 * nulling its private instance field, the credentials by emptying them. The proxy tests also
 * remove the registry values they add.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using Rendavan.FileDownloader;
using Telrevex.FileDownloader;
using Telrevex.Util;
using Telrevex.Web;
using Xunit;

namespace ThinInstaller.Tests
{
    public class DownloadTests
    {
        /// <summary>A local http server at a free port (its url), serving the content once on the thread returned, until closed.</summary>
        internal static Thread Serve(byte[] content, out HttpListener server, out string url)
        {
            // Binding to port 0 makes the OS pick a free port; the probe is stopped so the
            // HttpListener can take that same port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            // HttpListener prefixes must end with a slash, so the url ends in "/".
            url = "http://localhost:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            // Out parameters cannot be used inside a lambda, so the thread captures the local
            // copy.
            HttpListener listener = server = new HttpListener();
            server.Prefixes.Add(url);
            server.Start();
            Thread serving = new Thread(() =>
            {
                try
                {
                    // GetContext blocks until the first request; after one response the thread
                    // ends, so a second request gets no answer.
                    HttpListenerContext context = listener.GetContext();
                    context.Response.OutputStream.Write(content, 0, content.Length);
                    context.Response.Close();
                }
                catch (HttpListenerException)
                {
                    // Closed without a request.
                }
            });
            serving.Start();
            return serving;
        }

        /// <summary>A local server at a free port (its url) answering every request with the status after the delay in ms, counting the requests; stopped by Stop.</summary>
        private static TcpListener Answer(string status, int delay, int[] requests, out string url)
        {
            // Raw TCP lets the status line be any text, such as "502 Bad Gateway", with no
            // server-side HTTP logic.
            TcpListener server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            url = "http://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port + "/";
            new Thread(() =>
            {
                try
                {
                    // Connections are handled one at a time, and each sends back one answer. Stop
                    // ends the loop by making AcceptTcpClient throw.
                    while (true)
                        using (TcpClient client = server.AcceptTcpClient())
                        using (NetworkStream stream = client.GetStream())
                        {
                            StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                            // Reads request header lines up to the blank line that ends them; any
                            // body is left unread.
                            while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                            // An int[1] lets the caller read the count that the server thread
                            // raises. It is raised before the reply, so by the time the client has
                            // its answer the request has been counted.
                            requests[0]++;
                            Thread.Sleep(delay);
                            // Content-Length 2 matches the "ok" body, and Connection: close makes
                            // the client read to the end and not reuse the socket.
                            byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Length: 2\r\nConnection: close\r\n\r\nok");
                            stream.Write(answer, 0, answer.Length);
                        }
                }
                catch (Exception)
                {
                    // The server was stopped.
                }
            }).Start();
            return server;
        }

        // HttpDownloader's timeouts are set in seconds (15 to 300; through the LAN proxy 30 to 600).
        // The settings stay on the shared downloader, which is made anew afterwards.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void HttpDownloadWaitsTheTimeOutInSeconds(bool throughProxy)
        {
            int[] requests = new int[1];
            string url;
            // The answer comes 300 ms after the request.
            TcpListener server = Answer("200 OK", 300, requests, out url);
            RegistryKey settings = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings");
            // With the proxy on, requests go to this local server as a proxy; with it off, the
            // ProxyServer value is set but ignored.
            settings.SetValue("ProxyEnable", throughProxy ? 1 : 0);
            settings.SetValue("ProxyServer", url.Substring(7, url.Length - 8));
            HttpDownloaderReturnCode code;
            try
            {
                // An answer delayed 300 ms is longer than 20 or 40 read as milliseconds, so the
                // asserted Success relies on these values being read in a larger unit.
                HttpDownloader.Instance.TimeOut = 20;
                HttpDownloader.Instance.ProxyTimeOut = 40;
                // One attempt and no wait between attempts, so a timeout cannot be hidden by a
                // later retry and the test does not stall.
                HttpDownloader.Instance.RetryMax = 1;
                HttpDownloader.Instance.RetryWaitingTime = 0;
                code = HttpDownloader.Instance.SetParams((throughProxy ? "http://0.0.0.0:1/" : url) + "setup.exe", Path.Combine(TestPaths.NewTempFolder(), "setup.exe"),
                    TelrevexCredentialCache.DstCred, TelrevexCredentialCache.ProxyCred).Download(null, null);
            }
            finally
            {
                // Nulling the cached instance makes the next test build a downloader with default
                // timeouts and retries.
                TestPaths.Static(typeof(HttpDownloader), "instance").SetValue(null, null);
                settings.DeleteValue("ProxyEnable");
                settings.DeleteValue("ProxyServer");
                settings.Close();
                server.Stop();
            }

            Assert.Equal(HttpDownloaderReturnCode.Success, code);
        }

        // More retries than 5 are 5.
        [Fact]
        public void HttpDownloadRetriesAtMostFiveTimes()
        {
            int[] requests = new int[1];
            string url;
            // Every request fails with 502, so the request count equals the number of attempts the
            // downloader makes.
            TcpListener server = Answer("502 Bad Gateway", 0, requests, out url);
            try
            {
                HttpDownloader.Instance.RetryMax = 6;
                HttpDownloader.Instance.RetryWaitingTime = 0;
                HttpDownloader.Instance.SetParams(url + "setup.exe", Path.Combine(TestPaths.NewTempFolder(), "setup.exe"),
                    TelrevexCredentialCache.DstCred, TelrevexCredentialCache.ProxyCred).Download(null, null);
            }
            finally
            {
                TestPaths.Static(typeof(HttpDownloader), "instance").SetValue(null, null);
                server.Stop();
            }

            // With RetryMax 6 the server sees 5 requests; the server is already stopped here, so
            // the count no longer changes.
            Assert.Equal(5, requests[0]);
        }

        // A download into a temporary file (as LocalDownload asks, "<file>.$tmp") deletes its
        // destination without the suffix before the move, and no other file.
        [Fact]
        public void HttpDownloadIntoATemporaryFileLeavesOtherFiles()
        {
            HttpListener server;
            string url;
            Thread serving = Serve(Encoding.ASCII.GetBytes("notes"), out server, out url);
            string dir = TestPaths.NewTempFolder();
            // "notes.tx" is what cutting six characters, one too many, off "notes.txt.$tmp" would
            // leave, so a wrong strip of ".$tmp" would delete it.
            File.WriteAllText(Path.Combine(dir, "notes.tx"), "another file");
            HttpDownloaderReturnCode code = HttpDownloader.Instance.SetParams(url + "notes.txt", Path.Combine(dir, "notes.txt.$tmp"),
                TelrevexCredentialCache.DstCred, TelrevexCredentialCache.ProxyCred).Download(null, null);
            // The test waits up to 5 s for the serving thread, then closes the listener so a
            // thread still blocked in GetContext ends.
            serving.Join(5000);
            server.Close();

            Assert.Equal(HttpDownloaderReturnCode.Success, code);
            Assert.True(File.Exists(Path.Combine(dir, "notes.tx")));
        }

        // HttpDownloader writes an installer into the temporary file of its FileDownloadInfo, as
        // LocalDownload asks it to; End then puts the file in place and leaves no temporary file.
        [Fact]
        public void HttpDownloadGoesIntoTheTemporaryFileAndEndPutsItInPlace()
        {
            // The byte cast wraps, so the 10000 bytes repeat 0 to 255; a truncated or shifted copy
            // fails the equality check.
            byte[] content = new byte[10000];
            for (int i = 0; i < content.Length; i++) content[i] = (byte)i;
            HttpListener server;
            string url;
            Thread serving = Serve(content, out server, out url);

            string dir = TestPaths.NewTempFolder();
            FileToDownloadBean bean = new FileToDownloadBean();
            bean.ServerPath = url + "pkg/setup.exe";
            bean.LocalPath = Path.Combine(dir, "pkg", "setup.exe");
            FileDownloadInfo info = new FileDownloadInfo(bean);
            // The test follows LocalDownload's order: Begin, then Download into TempFilePath, then
            // mark the download finished, then End.
            info.Begin();
            long reported = 0;
            // The progress callback keeps the last size reported, which must equal the full 10000
            // bytes.
            HttpDownloaderReturnCode code = HttpDownloader.Instance.SetParams(bean.ServerPath, info.TempFilePath,
                TelrevexCredentialCache.DstCred, TelrevexCredentialCache.ProxyCred).Download(size => reported = size, info);
            info.DlStatus = FileDownloadStatus.DownLoadFinished;
            info.End();
            serving.Join(5000);
            server.Close();

            Assert.Equal(HttpDownloaderReturnCode.Success, code);
            Assert.Equal(content.Length, reported);
            Assert.Equal(content, File.ReadAllBytes(bean.LocalPath));
            Assert.False(File.Exists(info.TempFilePath));
        }
            // With the LAN proxy set in the registry, HttpDownloader goes through the proxy and, when
        // the proxy asks for Basic credentials, sends the proxy credentials it was given; so does the
        // check that a file is on the server.
        [Fact]
        public void HttpDownloadGoesThroughTheLanProxyWithItsCredentials()
        {
            byte[] content = Encoding.ASCII.GetBytes("through the proxy");
            // Basic credentials are the Base64 of "user:password"; the proxy accepts only a header
            // line equal to this exact text.
            string authorization = "Proxy-Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("proxyuser:proxypass"));
            TcpListener proxy = new TcpListener(IPAddress.Loopback, 0);
            proxy.Start();
            // The lambda shares this local variable through its closure; the test reads it after
            // joining the thread.
            int requests = 0;
            Thread serving = new Thread(() =>
            {
                try
                {
                    while (true)
                        using (TcpClient client = proxy.AcceptTcpClient())
                        using (NetworkStream stream = client.GetStream())
                        {
                            StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                            bool authorized = false;
                            for (string line = reader.ReadLine(); !string.IsNullOrEmpty(line); line = reader.ReadLine())
                                authorized |= line == authorization;
                            requests++;
                            // Without the header the proxy answers 407 with a Basic challenge,
                            // which the client must answer with a second request that carries
                            // credentials.
                            byte[] head = Encoding.ASCII.GetBytes(authorized
                                ? "HTTP/1.1 200 OK\r\nContent-Length: " + content.Length + "\r\nConnection: close\r\n\r\n"
                                : "HTTP/1.1 407 Proxy Authentication Required\r\nProxy-Authenticate: Basic realm=\"proxy\"\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                            stream.Write(head, 0, head.Length);
                            if (authorized)
                                stream.Write(content, 0, content.Length);
                        }
                }
                catch (SocketException)
                {
                    // The proxy was stopped.
                }
            });
            serving.Start();
            RegistryKey settings = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings");
            settings.SetValue("ProxyEnable", 1);
            settings.SetValue("ProxyServer", "http=127.0.0.1:" + ((IPEndPoint)proxy.LocalEndpoint).Port);
            // As the search keeps what the user gives in the proxy credential dialog.
            TelrevexCredentialCache.ProxyCred.Username = "proxyuser";
            TelrevexCredentialCache.ProxyCred.Password = "proxypass";
            string file = Path.Combine(TestPaths.NewTempFolder(), "database.xml");
            HttpDownloaderReturnCode code;
            bool exists;
            try
            {
                code = HttpDownloader.Instance.SetParams("http://0.0.0.0:1/database.xml", file, TelrevexCredentialCache.DstCred, TelrevexCredentialCache.ProxyCred).Download(null, null);
                // The check that a package's installer is on the server goes the same way.
                exists = IOUtilities.IsFileExist("http://0.0.0.0:1/pkg/setup.exe");
                // An https address, for which the LAN settings name no proxy, goes to its server.
                Assert.False(IOUtilities.IsFileExist("https://0.0.0.0:1/pkg/setup.exe"));
            }
            finally
            {
                // Emptying the shared credentials keeps later tests from sending them.
                TelrevexCredentialCache.ProxyCred.Username = TelrevexCredentialCache.ProxyCred.Password = string.Empty;
                settings.DeleteValue("ProxyEnable");
                settings.DeleteValue("ProxyServer");
                settings.Close();
                // Stop makes AcceptTcpClient throw a SocketException, ending the proxy thread,
                // which is joined before its count is read.
                proxy.Stop();
                serving.Join(5000);
            }

            Assert.Equal(HttpDownloaderReturnCode.Success, code);
            Assert.Equal(content, File.ReadAllBytes(file));
            Assert.True(exists);
            // The count is 4: the download and the existence check each send one request that gets
            // 407, then one with credentials; the https check reaches the proxy not at all.
            Assert.Equal(4, requests);
        }

        // The credentials the user gave are kept for the next run, their passwords not in clear.
        [Fact]
        public void SavedCredentialsKeepNoPasswordInClearAndReadBack()
        {
            // The credentials file is expected beside the assembly that holds
            // TelrevexCredentialCache.
            string file = Path.Combine(Path.GetDirectoryName(typeof(TelrevexCredentialCache).Assembly.Location), "Credential.cred");
            TelrevexCredentialCache.DstCred.Username = "serveruser";
            TelrevexCredentialCache.DstCred.Password = "serverpass";
            try
            {
                TelrevexCredentialCache.Save();
                Assert.DoesNotContain("serverpass", File.ReadAllText(file));
                // Clearing the password in memory means the value checked after Initialize can
                // only have come from the file.
                TelrevexCredentialCache.DstCred.Password = string.Empty;
                TelrevexCredentialCache.Initialize();
                Assert.Equal("serverpass", TelrevexCredentialCache.DstCred.Password);
                // ProxyCred had no password when Save ran, so it reads back empty.
                Assert.Equal(string.Empty, TelrevexCredentialCache.ProxyCred.Password);
            }
            finally
            {
                TelrevexCredentialCache.DstCred.Username = TelrevexCredentialCache.DstCred.Password = string.Empty;
                // The file is deleted so later runs do not load these credentials.
                File.Delete(file);
            }
        }
    }
}
