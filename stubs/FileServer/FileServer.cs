// Stand-in for the file server that DataManager (019) talks to (http://data.fileserver.example), which can't be had here.
// A plain HTTP server on 127.0.0.1:<port> that keeps the online files in a folder; its top-level folders are the online areas.
// - ClientAuth.aspx?u=&p=: the sign-in; any non-empty username and password answer "Ok" with a session cookie .ASPXAUTH,
//   else "Fail". ClientDeauth.aspx answers "Ok" and expires the cookie.
// - FolderSearcher.aspx[?id=<folder id>]: the root areas or a folder's children, as a DataTable written as XML with its schema
//   (Name, ObjectType, FolderId, FileId, Size, DateModified in ticks, ChildCount), as DataManager's OnlineFileInfo reads it.
// - PostCatcher.aspx: one segment of an upload (multipart form of UploadItem); the last segment is checked against its MD5,
//   unzipped when Zipped, and put under the target folder and PathStem with its LastModified. Answers
//   "file:<name>|len:<bytes received>|id:<file id>|fid:<folder id>" and a "folder:<path>|fid:<id>" line per folder made.
// - FileGetter.aspx?id=&start=&len=: a SolneNex.FileChunk of the file, written with BinaryFormatter, as DownloadItem reads it.
// - delete.aspx?id=&type=file|folder: deletes it.
// Ids are given to files and folders as they are listed, for as long as the server runs.
// Usage: FileServer <storage folder> [port]   (port 8081 by default)
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading.Tasks;
using SolneNex;

namespace FileServer
{
    public static class Program
    {
        private static string _root;
        private static readonly List<string> _paths = new List<string>();

        public static void Main(string[] args)
        {
            _root = args.Length > 0 ? Path.GetFullPath(args[0]) : Directory.GetCurrentDirectory();
            int port = args.Length > 1 ? Convert.ToInt32(args[1]) : 8081;

            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("Listening on http://127.0.0.1:" + port + "/ with the files of " + _root);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Task.Run(() =>
                {
                    using (client)
                    {
                        try
                        {
                            Answer(client.GetStream());
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.Message);
                        }
                    }
                });
            }
        }

        private static void Answer(NetworkStream stream)
        {
            string[] head = ReadHead(stream).Split(new string[] { "\r\n" }, StringSplitOptions.None);
            Console.WriteLine(head[0]);
            NameValueCollection headers = new NameValueCollection();
            for (int i = 1; i < head.Length; i++)
            {
                int colon = head[i].IndexOf(':');
                if (colon > 0)
                {
                    headers[head[i].Substring(0, colon).Trim()] = head[i].Substring(colon + 1).Trim();
                }
            }
            if ((headers["Expect"] ?? string.Empty).ToLowerInvariant() == "100-continue")
            {
                Write(stream, Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
            }
            byte[] body = new byte[Convert.ToInt32(headers["Content-Length"] ?? "0")];
            for (int read = 0; read < body.Length; )
            {
                read += stream.Read(body, read, body.Length - read);
            }

            Uri uri = new Uri(new Uri("http://127.0.0.1/"), head[0].Split(' ')[1]);
            NameValueCollection query = System.Web.HttpUtility.ParseQueryString(uri.Query);
            switch (uri.AbsolutePath.ToLowerInvariant())
            {
                case "/clientauth.aspx":
                    if (!string.IsNullOrEmpty(query["u"]) && !string.IsNullOrEmpty(query["p"]))
                    {
                        SendText(stream, "Ok", "Set-Cookie: .ASPXAUTH=" + Guid.NewGuid().ToString("N") + "; path=/\r\n");
                    }
                    else
                    {
                        SendText(stream, "Fail", string.Empty);
                    }
                    break;
                case "/clientdeauth.aspx":
                    SendText(stream, "Ok", "Set-Cookie: .ASPXAUTH=; expires=Thu, 01 Jan 1970 00:00:00 GMT; path=/\r\n");
                    break;
                case "/foldersearcher.aspx":
                    Send(stream, "text/xml; charset=utf-8", string.Empty, Encoding.UTF8.GetBytes(List(query["id"] == null ? _root : PathOf(Convert.ToInt64(query["id"])))));
                    break;
                case "/postcatcher.aspx":
                    SendText(stream, Upload(Form(body, headers["Content-Type"])), string.Empty);
                    break;
                case "/filegetter.aspx":
                    Send(stream, "application/octet-stream", string.Empty, Chunk(PathOf(Convert.ToInt64(query["id"])), Convert.ToInt64(query["start"]), Convert.ToInt32(query["len"])));
                    break;
                case "/delete.aspx":
                    string path = PathOf(Convert.ToInt64(query["id"]));
                    if (query["type"] == "folder")
                    {
                        Directory.Delete(path, true);
                    }
                    else
                    {
                        File.Delete(path);
                    }
                    SendText(stream, "Ok", string.Empty);
                    break;
                default:
                    Write(stream, Encoding.ASCII.GetBytes("HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"));
                    break;
            }
        }

        #region Files and ids

        private static long IdOf(string path)
        {
            lock (_paths)
            {
                int index = _paths.IndexOf(path);
                if (index < 0)
                {
                    _paths.Add(path);
                    index = _paths.Count - 1;
                }
                return index + 1;
            }
        }

        // -1 and 0 are the root
        private static string PathOf(long id)
        {
            lock (_paths)
            {
                return id < 1 ? _root : _paths[(int)id - 1];
            }
        }

        // The path DataManager shows for a folder: its areas and sub-folders joined by '\'
        private static string TreePath(string folder)
        {
            return Path.GetRelativePath(_root, folder).Replace(Path.DirectorySeparatorChar, '\\');
        }

        private static string List(string folder)
        {
            DataTable table = new DataTable("OnlineObjects");
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("ObjectType", typeof(string));
            table.Columns.Add("FolderId", typeof(long));
            table.Columns.Add("FileId", typeof(long));
            table.Columns.Add("Size", typeof(long));
            table.Columns.Add("DateModified", typeof(long));
            table.Columns.Add("ChildCount", typeof(int));
            foreach (DirectoryInfo dir in new DirectoryInfo(folder).GetDirectories())
            {
                table.Rows.Add(dir.Name, "Folder", IdOf(dir.FullName), 0L, 0L, dir.LastWriteTime.Ticks, dir.GetFileSystemInfos().Length);
            }
            foreach (FileInfo file in new DirectoryInfo(folder).GetFiles())
            {
                table.Rows.Add(file.Name, "File", IdOf(folder), IdOf(file.FullName), file.Length, file.LastWriteTime.Ticks, 0);
            }
            using (StringWriter writer = new StringWriter())
            {
                table.WriteXml(writer, XmlWriteMode.WriteSchema);
                return writer.ToString();
            }
        }

        private static string Upload(Dictionary<string, byte[]> form)
        {
            string id = Text(form, "Id");
            string received = Path.Combine(Path.GetTempPath(), "FileServer_" + Path.GetFileName(id) + ".part");
            using (FileStream part = new FileStream(received, FileMode.OpenOrCreate, FileAccess.Write))
            {
                part.Position = Convert.ToInt64(Text(form, "StartByte"));
                byte[] segment = form["file"];
                part.Write(segment, 0, segment.Length);
            }
            long receivedLength = new FileInfo(received).Length;

            string folder = PathOf(Convert.ToInt64(Text(form, "TargetFolderId")));
            StringBuilder newFolders = new StringBuilder();
            foreach (string name in Text(form, "PathStem").Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries))
            {
                folder = Path.Combine(folder, Path.GetFileName(name));
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                    newFolders.Append("\r\nfolder:" + TreePath(folder) + "|fid:" + IdOf(folder));
                }
            }

            string sourceName = Text(form, "Name");
            string fileName = sourceName.Substring(sourceName.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
            long fileId = 0;
            if (Text(form, "LastSegment") == "True")
            {
                if (BRIRORENFileServerHelpers.GetMD5HashFromFile(received) != Text(form, "MD5Hash"))
                {
                    File.Delete(received);
                    return "MD5 failed";
                }
                if (Text(form, "Zipped") == "True")
                {
                    string unzipped = BRIRORENFileServerHelpers.Decompress(received);
                    File.Delete(received);
                    received = unzipped;
                }
                string target = Path.Combine(folder, fileName);
                File.Move(received, target, true);
                File.SetLastWriteTime(target, new DateTime(Convert.ToInt64(Text(form, "LastModified"))));
                fileId = IdOf(target);
            }
            return "file:" + fileName + "|len:" + receivedLength + "|id:" + fileId + "|fid:" + IdOf(folder) + newFolders;
        }

        private static byte[] Chunk(string file, long start, int length)
        {
            FileChunk fileChunk = new FileChunk();
            using (FileStream stream = File.OpenRead(file))
            {
                fileChunk.FileLength = stream.Length;
                fileChunk.StartByte = start;
                fileChunk.Chunk = new byte[Math.Max(0, Math.Min(length, stream.Length - start))];
                stream.Position = start;
                stream.ReadExactly(fileChunk.Chunk);
            }
            fileChunk.ChunkLength = fileChunk.Chunk.Length;
            fileChunk.MD5Hash = BRIRORENFileServerHelpers.GetMD5HashFromFile(file);
            using (MemoryStream ms = new MemoryStream())
            {
                new BinaryFormatter().Serialize(ms, fileChunk);
                return ms.ToArray();
            }
        }
        #endregion

        #region HTTP

        private static string ReadHead(NetworkStream stream)
        {
            StringBuilder head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                int b = stream.ReadByte();
                if (b < 0)
                {
                    break;
                }
                head.Append((char)b);
            }
            return head.ToString().TrimEnd();
        }

        // The parts of a multipart/form-data body by name; the file part (the one with a filename) is "file"
        private static Dictionary<string, byte[]> Form(byte[] body, string contentType)
        {
            byte[] delimiter = Encoding.ASCII.GetBytes("\r\n--" + contentType.Substring(contentType.IndexOf("boundary=") + 9));
            Dictionary<string, byte[]> form = new Dictionary<string, byte[]>();
            int start = IndexOf(body, delimiter, 0);
            while (start >= 0)
            {
                int end = IndexOf(body, delimiter, start + delimiter.Length);
                int headEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start + delimiter.Length);
                if (end < 0 || headEnd < 0 || headEnd > end)
                {
                    break;
                }
                string partHead = Encoding.UTF8.GetString(body, start, headEnd - start);
                int nameAt = partHead.IndexOf("name=\"") + 6;
                string name = partHead.Contains("filename=\"") ? "file" : partHead.Substring(nameAt, partHead.IndexOf('"', nameAt) - nameAt);
                form[name] = body.AsSpan(headEnd + 4, end - headEnd - 4).ToArray();
                start = end;
            }
            return form;
        }

        private static string Text(Dictionary<string, byte[]> form, string name)
        {
            return form.ContainsKey(name) ? Encoding.UTF8.GetString(form[name]) : string.Empty;
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            return from > data.Length ? -1 : data.AsSpan(from).IndexOf(pattern) is int i && i >= 0 ? from + i : -1;
        }

        private static void SendText(NetworkStream stream, string text, string extraHeaders)
        {
            Send(stream, "text/plain; charset=utf-8", extraHeaders, Encoding.UTF8.GetBytes(text));
        }

        private static void Send(NetworkStream stream, string contentType, string extraHeaders, byte[] body)
        {
            Write(stream, Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: " + contentType + "\r\n" + extraHeaders + "Content-Length: " + body.Length + "\r\nConnection: close\r\n\r\n"));
            Write(stream, body);
        }

        private static void Write(NetworkStream stream, byte[] bytes)
        {
            stream.Write(bytes, 0, bytes.Length);
        }
        #endregion
    }
}
