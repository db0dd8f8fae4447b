using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Rendavan.FileDownloader;
using Telrevex.FileDownloader;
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
    }
}
