// Stand-in for the vendor's two web servers that the gateway (036) talks to, which can't be had here. One plain HTTP server
// on 127.0.0.1:<port> answers for both:
// - the licence server (http://licenses.example/, WindowLicenseManager): it always refuses. ServerTest.aspx echoes its token
//   reversed, so the licence manager sees the server as reachable; ClientAuth.aspx answers "Not Ok"; GetLicenses.aspx "not found".
// - the module catalogue (http://data.vendor.example/, WindowAppBrowser): modulesearcher.aspx lists the module archives (*.zip)
//   of a folder as ModuleDescriptions, read from each archive's ModuleMetaData xml; moduledownload.aspx?archivename=X serves X.zip;
//   moduleinfo.aspx and modulechangelog.aspx?archivename=X show X.zip's module details and change log as plain HTML.
// Usage: VendorServer <archive folder> [port]   (port 8080 by default)
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using SolneNex;

namespace VendorServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string archiveFolder = args.Length > 0 ? Path.GetFullPath(args[0]) : Directory.GetCurrentDirectory();
            int port = args.Length > 1 ? Convert.ToInt32(args[1]) : 8080;

            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("Listening on http://127.0.0.1:" + port + "/ with the module archives of " + archiveFolder);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Task.Run(() =>
                {
                    using (client)
                    {
                        try
                        {
                            Answer(client.GetStream(), archiveFolder);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.Message);
                        }
                    }
                });
            }
        }

        private static void Answer(NetworkStream stream, string archiveFolder)
        {
            StreamReader reader = new StreamReader(stream, Encoding.ASCII);
            string requestLine = reader.ReadLine();
            while (!string.IsNullOrEmpty(reader.ReadLine()))
            {
            }
            if (requestLine == null)
            {
                return;
            }
            Uri uri = new Uri(new Uri("http://127.0.0.1/"), requestLine.Split(' ')[1]);
            System.Collections.Specialized.NameValueCollection query = System.Web.HttpUtility.ParseQueryString(uri.Query);
            Console.WriteLine(requestLine);

            switch (uri.AbsolutePath.ToLowerInvariant())
            {
                case "/servertest.aspx":
                    char[] token = (query["q"] ?? string.Empty).ToCharArray();
                    Array.Reverse(token);
                    Send(stream, "200 OK", "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(new string(token)));
                    break;
                case "/clientauth.aspx":
                    Send(stream, "200 OK", "text/plain; charset=utf-8", Encoding.UTF8.GetBytes("Not Ok"));
                    break;
                case "/getlicenses.aspx":
                    Send(stream, "200 OK", "text/plain; charset=utf-8", Encoding.UTF8.GetBytes("not found"));
                    break;
                case "/modulesearcher.aspx":
                    Send(stream, "200 OK", "text/xml; charset=utf-8", ListModules(archiveFolder));
                    break;
                case "/moduledownload.aspx":
                case "/moduleinfo.aspx":
                case "/modulechangelog.aspx":
                    string archive = Path.Combine(archiveFolder, Path.GetFileName(query["archivename"] ?? string.Empty) + ".zip");
                    if (File.Exists(archive) && uri.AbsolutePath.ToLowerInvariant() == "/moduleinfo.aspx")
                    {
                        Send(stream, "200 OK", "text/html; charset=utf-8", ModuleInfoPage(archive));
                    }
                    else if (File.Exists(archive) && uri.AbsolutePath.ToLowerInvariant() == "/modulechangelog.aspx")
                    {
                        Send(stream, "200 OK", "text/html; charset=utf-8", ChangeLogPage(archive));
                    }
                    else if (File.Exists(archive))
                    {
                        Send(stream, "200 OK", "application/zip", File.ReadAllBytes(archive));
                    }
                    else
                    {
                        Send(stream, "404 Not Found", "text/plain; charset=utf-8", Encoding.UTF8.GetBytes("not found"));
                    }
                    break;
                default:
                    Send(stream, "404 Not Found", "text/plain; charset=utf-8", Encoding.UTF8.GetBytes("not found"));
                    break;
            }
        }

        private static void Send(NetworkStream stream, string status, string contentType, byte[] body)
        {
            byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: " + contentType + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
            stream.Write(head, 0, head.Length);
            stream.Write(body, 0, body.Length);
        }

        private static byte[] ListModules(string archiveFolder)
        {
            ModuleDescriptions descriptions = new ModuleDescriptions() { Modules = new List<ModuleDescription>() };
            foreach (string archive in Directory.GetFiles(archiveFolder, "*.zip"))
            {
                ModuleDescription md = DescribeArchive(archive);
                if (md != null)
                {
                    descriptions.Modules.Add(md);
                }
            }
            using (MemoryStream ms = new MemoryStream())
            {
                new XmlSerializer(typeof(ModuleDescriptions)).Serialize(ms, descriptions);
                return ms.ToArray();
            }
        }

        // As the installer (024) reads an archive: "BralaZa Gateway.exe" at its top is a gateway update, else the first
        // top-level xml whose root is ModuleMetaData names the module.
        private static ModuleDescription DescribeArchive(string archive)
        {
            using (ZipArchive zip = ZipFile.OpenRead(archive))
            {
                ModuleDescription md = new ModuleDescription() { ArchiveName = Path.GetFileNameWithoutExtension(archive) };
                string executable = null;
                if (zip.GetEntry("BralaZa Gateway.exe") != null)
                {
                    md.ProductName = "VA Gateway";
                    md.ModuleGroup = "Basic Solutions";
                    executable = "BralaZa Gateway.exe";
                }
                else
                {
                    XElement metaData = ReadMetaData(zip);
                    if (metaData != null)
                    {
                        md.ProductName = (string)metaData.Element("ModuleName");
                        md.ModuleGroup = (string)metaData.Element("ModuleGroup");
                        executable = (string)metaData.Element("Executable");
                    }
                }
                if (md.ProductName == null)
                {
                    return null;
                }
                ZipArchiveEntry exeEntry = executable == null ? null : zip.GetEntry(executable);
                md.CompileDate = exeEntry == null ? File.GetLastWriteTime(archive) : exeEntry.LastWriteTime.DateTime;
                md.Version = FileVersionOf(zip, executable) ?? FileVersionOf(zip, Path.ChangeExtension(executable ?? string.Empty, ".dll")) ?? "0.0";
                return md;
            }
        }

        private static XElement ReadMetaData(ZipArchive zip)
        {
            foreach (ZipArchiveEntry entry in zip.Entries)
            {
                if (entry.FullName.Contains("/") || !entry.FullName.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                XElement metaData;
                try
                {
                    using (Stream s = entry.Open())
                    {
                        metaData = XElement.Load(s);
                    }
                }
                catch (XmlException)
                {
                    continue;
                }
                if (metaData.Name.LocalName == "ModuleMetaData")
                {
                    return metaData;
                }
            }
            return null;
        }

        // moduleinfo.aspx: the module's name, groups, version and date, as plain HTML
        private static byte[] ModuleInfoPage(string archive)
        {
            ModuleDescription md = DescribeArchive(archive);
            XElement metaData;
            using (ZipArchive zip = ZipFile.OpenRead(archive))
            {
                metaData = ReadMetaData(zip);
            }
            StringBuilder html = new StringBuilder("<html><body><h2>" + WebUtility.HtmlEncode(md == null ? Path.GetFileNameWithoutExtension(archive) : md.ProductName) + "</h2><table>");
            if (md != null)
            {
                html.Append("<tr><td>Group</td><td>" + WebUtility.HtmlEncode(md.ModuleGroup) + "</td></tr>");
                if (metaData != null)
                {
                    html.Append("<tr><td>Primary group</td><td>" + WebUtility.HtmlEncode((string)metaData.Element("PrimaryGroup")) + "</td></tr>");
                    html.Append("<tr><td>Secondary group</td><td>" + WebUtility.HtmlEncode((string)metaData.Element("SecondaryGroup")) + "</td></tr>");
                }
                html.Append("<tr><td>Version</td><td>" + WebUtility.HtmlEncode(md.Version) + "</td></tr>");
                html.Append("<tr><td>Date</td><td>" + md.CompileDate.ToString("yyyy-MM-dd") + "</td></tr>");
            }
            html.Append("</table></body></html>");
            return Encoding.UTF8.GetBytes(html.ToString());
        }

        // modulechangelog.aspx: the archive's change-log text file (a .txt whose name holds "changelog" or "change log"), as plain HTML
        private static byte[] ChangeLogPage(string archive)
        {
            string changeLog = null;
            using (ZipArchive zip = ZipFile.OpenRead(archive))
            {
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    string name = entry.Name.ToLowerInvariant().Replace(" ", string.Empty).Replace("-", string.Empty).Replace("_", string.Empty);
                    if (name.EndsWith(".txt") && name.Contains("changelog"))
                    {
                        using (StreamReader reader = new StreamReader(entry.Open()))
                        {
                            changeLog = reader.ReadToEnd();
                        }
                        break;
                    }
                }
            }
            string body = changeLog == null ? "<p>This archive holds no change log.</p>" : "<pre>" + WebUtility.HtmlEncode(changeLog) + "</pre>";
            return Encoding.UTF8.GetBytes("<html><body><h2>" + WebUtility.HtmlEncode(Path.GetFileNameWithoutExtension(archive)) + "</h2>" + body + "</body></html>");
        }

        // The version of an archived program, from the exe or (an apphost built off Windows has none) its dll.
        private static string FileVersionOf(ZipArchive zip, string name)
        {
            ZipArchiveEntry entry = name == null ? null : zip.GetEntry(name);
            if (entry == null)
            {
                return null;
            }
            string temp = Path.GetTempFileName();
            entry.ExtractToFile(temp, true);
            string version = FileVersionInfo.GetVersionInfo(temp).FileVersion;
            File.Delete(temp);
            return string.IsNullOrEmpty(version) ? null : version;
        }
    }
}
