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
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            url = "http://localhost:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            HttpListener listener = server = new HttpListener();
            server.Prefixes.Add(url);
            server.Start();
            Thread serving = new Thread(() =>
            {
                try
                {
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

        // HttpDownloader writes an installer into the temporary file of its FileDownloadInfo, as
        // LocalDownload asks it to; End then puts the file in place and leaves no temporary file.
        [Fact]
        public void HttpDownloadGoesIntoTheTemporaryFileAndEndPutsItInPlace()
        {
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
            info.Begin();
            long reported = 0;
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
            string authorization = "Proxy-Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("proxyuser:proxypass"));
            TcpListener proxy = new TcpListener(IPAddress.Loopback, 0);
            proxy.Start();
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
                TelrevexCredentialCache.ProxyCred.Username = TelrevexCredentialCache.ProxyCred.Password = string.Empty;
                settings.DeleteValue("ProxyEnable");
                settings.DeleteValue("ProxyServer");
                settings.Close();
                proxy.Stop();
                serving.Join(5000);
            }

            Assert.Equal(HttpDownloaderReturnCode.Success, code);
            Assert.Equal(content, File.ReadAllBytes(file));
            Assert.True(exists);
            Assert.Equal(4, requests);
        }
    }
}
