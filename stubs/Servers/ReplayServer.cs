// Stand-in for the replay server that ReplayTransfer calls (its PHP pages): an HTTP server on
// 127.0.0.1 that keeps replays and pictures as files in a folder.
//   createReplayEntry.php          a new replay id, as bare text
//   postReplay.php?replayId=ID     stores the form's rawData file under ID; answers ID
//   getReplay.php?replayId=ID      the replay stored under ID; 404 for an unknown id
//   postPicture.php                stores the form's rawData file as a picture; answers its address
//   pictures/N.jpg                 a picture stored
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Servers
{
    public sealed class ReplayServer : IDisposable
    {
        readonly HttpListener m_listener = new HttpListener();

        /// The address to give ReplayTransfer (its m_serverUrl), ending in a slash.
        public readonly string Url;
        /// Replays are kept in Folder/replays/ID, pictures in Folder/pictures/N.jpg.
        public readonly string Folder;

        /// Serves on the port given (0: a free one), keeping its files in the folder.
        public ReplayServer(string folder, int port)
        {
            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Folder = folder;
            Directory.CreateDirectory(Path.Combine(folder, "replays"));
            Directory.CreateDirectory(Path.Combine(folder, "pictures"));
            Url = "http://127.0.0.1:" + port + "/";
            m_listener.Prefixes.Add(Url);
            m_listener.Start();
            Task.Run(Serve);
        }

        async Task Serve()
        {
            while (m_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await m_listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Answer(context);
                }
                catch (Exception e)
                {
                    Reply(context, 500, e.Message, null);
                }
            }
        }

        void Answer(HttpListenerContext context)
        {
            string id = context.Request.QueryString["replayId"];
            string replay = string.IsNullOrEmpty(id) ? null : Path.Combine(Folder, "replays", Path.GetFileName(id));
            string page = context.Request.Url.AbsolutePath.TrimStart('/');
            byte[] data;
            if (page == "createReplayEntry.php")
            {
                int next = 1;
                foreach (string file in Directory.GetFiles(Path.Combine(Folder, "replays")))
                {
                    int n;
                    if (int.TryParse(Path.GetFileName(file), out n))
                    {
                        next = Math.Max(next, n + 1);
                    }
                }
                File.WriteAllBytes(Path.Combine(Folder, "replays", next.ToString()), new byte[0]);
                Reply(context, 200, "OK", Encoding.UTF8.GetBytes(next.ToString()));
            }
            else if (page == "postReplay.php" && replay != null && (data = FormFile(context.Request, "rawData")) != null)
            {
                File.WriteAllBytes(replay, data);
                Reply(context, 200, "OK", Encoding.UTF8.GetBytes(id));
            }
            else if (page == "getReplay.php" && replay != null && File.Exists(replay))
            {
                Reply(context, 200, "OK", File.ReadAllBytes(replay));
            }
            else if (page == "getReplay.php")
            {
                Reply(context, 404, "No replay " + id, null);
            }
            else if (page == "postPicture.php" && (data = FormFile(context.Request, "rawData")) != null)
            {
                string name = (Directory.GetFiles(Path.Combine(Folder, "pictures")).Length + 1) + ".jpg";
                File.WriteAllBytes(Path.Combine(Folder, "pictures", name), data);
                Reply(context, 200, "OK", Encoding.UTF8.GetBytes(Url + "pictures/" + name));
            }
            else if (page.StartsWith("pictures/") && File.Exists(Path.Combine(Folder, "pictures", Path.GetFileName(page))))
            {
                Reply(context, 200, "OK", File.ReadAllBytes(Path.Combine(Folder, "pictures", Path.GetFileName(page))));
            }
            else
            {
                Reply(context, 400, "Bad request", null);
            }
            Console.WriteLine("[replay server] " + context.Request.Url.PathAndQuery + ": " + context.Response.StatusCode);
        }

        static void Reply(HttpListenerContext context, int status, string description, byte[] body)
        {
            context.Response.StatusCode = status;
            context.Response.StatusDescription = description;
            body = body ?? Encoding.UTF8.GetBytes(description);
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        /// The file sent in the multipart form's field of that name, or null.
        static byte[] FormFile(HttpListenerRequest request, string field)
        {
            string type = request.ContentType ?? string.Empty;
            int b = type.IndexOf("boundary=", StringComparison.Ordinal);
            if (b < 0)
            {
                return null;
            }
            MemoryStream body = new MemoryStream();
            request.InputStream.CopyTo(body);
            byte[] all = body.ToArray();
            int start = IndexOf(all, Encoding.UTF8.GetBytes("name=\"" + field + "\""), 0);
            start = start < 0 ? -1 : IndexOf(all, Encoding.UTF8.GetBytes("\r\n\r\n"), start);
            if (start < 0)
            {
                return null;
            }
            start += 4;
            int end = IndexOf(all, Encoding.UTF8.GetBytes("\r\n--" + type.Substring(b + 9).Trim('"')), start);
            return end < 0 ? null : all.AsSpan(start, end - start).ToArray();
        }

        static int IndexOf(byte[] data, byte[] part, int from)
        {
            int i = data.AsSpan(from).IndexOf(part);
            return i < 0 ? -1 : from + i;
        }

        public void Dispose()
        {
            m_listener.Close();
        }
    }
}
