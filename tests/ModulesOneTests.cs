using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Module_DataManager.DownloadCode;
using Xunit;

namespace Tests
{
    public class ModulesOneTests
    {
        // 019: logging in to the file server (WindowMain.RequestAuthorization) reads the text answer and keeps the session cookie
        [Fact]
        public void DownloadNow_TextAnswerAndSessionCookie()
        {
            DownloadObject downloadObject = Fetch("ClientAuth.aspx?u=ann&p=pw", "text/plain; charset=utf-8", Encoding.UTF8.GetBytes("Ok"));

            Assert.Equal("Ok", downloadObject.AllText);
            Assert.NotNull(downloadObject.AssociatedCookies.GetCookies(downloadObject.Uri)[".ASPXAUTH"]);
        }

        // 019: a file chunk (DownloadItem, FileGetter.aspx) is a binary body, kept byte for byte and not read as text
        [Fact]
        public void DownloadNow_BinaryBodyKeptRaw()
        {
            byte[] chunk = { 0, 1, 2, 255, 31, 139 };
            DownloadObject downloadObject = Fetch("FileGetter.aspx?id=7&start=0&len=6", "application/octet-stream", chunk);

            Assert.Equal(chunk, downloadObject.FullStreamBytes);
            Assert.Equal(string.Empty, downloadObject.AllText);
        }

        private static DownloadObject Fetch(string pathAndQuery, string contentType, byte[] body)
        {
            TcpListener port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/";
            port.Stop();

            using (HttpListener server = new HttpListener())
            {
                server.Prefixes.Add(url);
                server.Start();
                Task.Run(() =>
                {
                    HttpListenerContext context = server.GetContext();
                    context.Response.ContentType = contentType;
                    context.Response.Headers.Add("Set-Cookie", ".ASPXAUTH=session1; path=/");
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                });

                DownloadObject downloadObject = new DownloadObject(1, new Uri(url + pathAndQuery));
                downloadObject.AssociatedCookies = new CookieContainer();
                Assert.True(new Download().DownloadNow(ref downloadObject));
                return downloadObject;
            }
        }
    }
}
