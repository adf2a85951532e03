/*
 * Serves the files of one folder over HTTP, reachable only through the loopback interface. Start
 * binds to a free port and records it in Port, then runs Listen on a background thread. Listen
 * accepts connections and queues each one to the thread pool, where Answer reads a single request,
 * sends the file or a 404 and closes the connection. Stop stops the listener, which makes the
 * blocked accept throw and so ends Listen. RootDirectory must be set before any request arrives.
 */
namespace Module_GoogleViewer.Controls
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;

    /// <summary>
    /// Local HTTP file server: serves the files of RootDirectory at http://127.0.0.1:Port/&lt;file&gt;,
    /// so that the Google Earth page can fetch the overlay images the KML names.
    /// </summary>
    public class Server
    {
        TcpListener listener;
        Thread listenerThread;

        public string RootDirectory { get; set; }

        /// <summary>
        /// The port the server listens on; a free one is taken at Start.
        /// </summary>
        public int Port { get; private set; }

        public void Start()
        {
            // Port 0 lets the system choose a free port, and binding to loopback accepts only
            // local connections.
            listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The chosen port is known only once the listener has started, so it is read back
            // here.
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;

            listenerThread = new Thread(Listen);
            listenerThread.IsBackground = true;
            listenerThread.Start();
        }

        public void Stop()
        {
            if (listener != null)
            {
                listener.Stop();
                listener = null;
            }
        }

        void Listen()
        {
            // The listener is copied to a local, so Stop setting the field to null cannot cause a
            // null dereference in the loop; the stopped listener throws instead, and the catches
            // end the thread.
            TcpListener current = listener;
            try
            {
                while (true)
                {
                    TcpClient client = current.AcceptTcpClient();
                    // Each iteration declares a new client variable, so each queued delegate
                    // answers its own connection while the loop goes back to accepting.
                    ThreadPool.QueueUserWorkItem(delegate { Answer(client); });
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        void Answer(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                    string requestLine = reader.ReadLine();
                    // Header lines are read and dropped up to the blank line that ends them; a
                    // request body is not read.
                    while (!string.IsNullOrEmpty(reader.ReadLine())) { }

                    // "GET /<file> HTTP/1.1"
                    string[] parts = requestLine == null ? new string[0] : requestLine.Split(' ');
                    // Example: "GET /over%20lay.png?x=1 HTTP/1.1" gives "/over%20lay.png?x=1",
                    // then "over%20lay.png", then "over lay.png".
                    string fileName = parts.Length > 1 ? Uri.UnescapeDataString(parts[1].Split('?')[0].TrimStart('/')) : string.Empty;
                    // GetFileName keeps only the last path segment, so "a/b/c.png" is looked up as
                    // c.png directly in RootDirectory.
                    string filePath = Path.Combine(RootDirectory, Path.GetFileName(fileName));

                    // Any other request, such as a non-GET method, an empty name or a missing
                    // file, gets a 404 with an empty body.
                    if (parts.Length > 1 && parts[0] == "GET" && fileName.Length > 0 && File.Exists(filePath))
                    {
                        byte[] content = File.ReadAllBytes(filePath);
                        WriteHeader(stream, "200 OK", ContentType(filePath), content.Length);
                        stream.Write(content, 0, content.Length);
                    }
                    else
                    {
                        WriteHeader(stream, "404 Not Found", "text/plain", 0);
                    }
                }
                catch (IOException) { }
            }
        }

        static void WriteHeader(Stream stream, string status, string contentType, int contentLength)
        {
            // With Connection: close and an exact Content-Length, the client knows the body is
            // complete, and the using blocks then close the socket.
            byte[] header = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: " + contentType + "\r\nContent-Length: " + contentLength + "\r\nConnection: close\r\n\r\n");
            stream.Write(header, 0, header.Length);
        }

        static string ContentType(string filePath)
        {
            // Only .png and .kml have their own types; every other file is sent as generic binary.
            switch (Path.GetExtension(filePath).ToLowerInvariant())
            {
                case ".png": return "image/png";
                case ".kml": return "application/vnd.google-earth.kml+xml";
                default: return "application/octet-stream";
            }
        }
    }
}
