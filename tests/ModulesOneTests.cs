/*
 * Runs Download.DownloadNow against a one-shot local HTTP listener and checks what the
 * DownloadObject holds afterwards: decoded text, raw bytes and cookies. Each test goes through
 * Fetch, which serves a single canned response with the given content type, an optional
 * Content-Encoding and a session cookie, whatever path is asked for, and returns the filled
 * object.
 */
using System;
using System.IO;
using System.IO.Compression;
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
            // The cookie comes from the Set-Cookie header that Fetch always sends; its path=/ lets
            // it match the request Uri.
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

        // 019: a text answer is read in the charset its content type names, also when it comes gzip-compressed
        [Fact]
        public void DownloadNow_TextReadInStatedCharset()
        {
            // Each of the two non-ASCII letters is one byte in Latin-1 but two in UTF-8, so the
            // text only reads back right if the stated charset is used.
            byte[] latin1 = Encoding.Latin1.GetBytes("Gr\u00fc\u00dfe");
            Assert.Equal("Gr\u00fc\u00dfe", Fetch("FolderSearcher.aspx", "text/plain; charset=iso-8859-1", latin1).AllText);

            MemoryStream zipped = new MemoryStream();
            // Disposing the GZipStream writes its last block and trailer before zipped is read; it
            // also closes zipped, whose ToArray still returns the bytes.
            using (GZipStream gzip = new GZipStream(zipped, CompressionMode.Compress))
            {
                gzip.Write(latin1, 0, latin1.Length);
            }
            Assert.Equal("Gr\u00fc\u00dfe", Fetch("FolderSearcher.aspx", "text/plain; charset=iso-8859-1", zipped.ToArray(), "gzip").AllText);
        }

        private static DownloadObject Fetch(string pathAndQuery, string contentType, byte[] body, string contentEncoding = null)
        {
            // Port 0 makes the system pick a free port; the listener is stopped again so that
            // HttpListener can claim that port.
            TcpListener port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/";
            port.Stop();

            using (HttpListener server = new HttpListener())
            {
                server.Prefixes.Add(url);
                server.Start();
                // Serves one request only: GetContext blocks until DownloadNow connects, and the
                // headers are added before the body because the first write sends them.
                Task.Run(() =>
                {
                    HttpListenerContext context = server.GetContext();
                    context.Response.ContentType = contentType;
                    if (contentEncoding != null)
                        context.Response.Headers.Add("Content-Encoding", contentEncoding);
                    context.Response.Headers.Add("Set-Cookie", ".ASPXAUTH=session1; path=/");
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                });

                DownloadObject downloadObject = new DownloadObject(1, new Uri(url + pathAndQuery));
                // A container is set before the call so the asserts have somewhere to look up the
                // cookie the response sets.
                downloadObject.AssociatedCookies = new CookieContainer();
                Assert.True(new Download().DownloadNow(ref downloadObject));
                return downloadObject;
            }
        }
    }
}
