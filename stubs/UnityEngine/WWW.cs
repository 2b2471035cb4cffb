// Stand-in for the engine's web requests (WWW, WWWForm): real HTTP GET/POST through HttpClient on a
// background task (file:// URLs read the file at once); form posts are real url-encoded or multipart bodies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace UnityEngine
{
    public sealed class WWW : IDisposable, IAsyncWait
    {
        static readonly HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };

        readonly string m_url;
        readonly CancellationTokenSource m_cancel = new CancellationTokenSource();
        readonly Dictionary<string, string> m_responseHeaders = new Dictionary<string, string>();
        byte[] m_bytes = new byte[0];
        string m_error;
        volatile bool m_done;

        public WWW(string url) : this(url, null, (Dictionary<string, string>)null)
        {
        }

        public WWW(string url, WWWForm form) : this(url, form.data, form.headers)
        {
        }

        public WWW(string url, byte[] postData) : this(url, postData, (Dictionary<string, string>)null)
        {
        }

        public WWW(string url, byte[] postData, Hashtable headers) : this(url, postData, ToDictionary(headers))
        {
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            m_url = url;
            if (url != null && url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                ReadFile(url.Substring(7));
                return;
            }
            Engine.TrackRequest(Task.Run(() => Request(url, postData, headers)));
        }

        static Dictionary<string, string> ToDictionary(Hashtable headers)
        {
            if (headers == null)
            {
                return null;
            }
            Dictionary<string, string> d = new Dictionary<string, string>();
            foreach (DictionaryEntry e in headers)
            {
                d[e.Key.ToString()] = e.Value == null ? string.Empty : e.Value.ToString();
            }
            return d;
        }

        void ReadFile(string path)
        {
            try
            {
                if (!File.Exists(path) && File.Exists(Uri.UnescapeDataString(path)))
                {
                    path = Uri.UnescapeDataString(path);
                }
                m_bytes = File.ReadAllBytes(path);
            }
            catch (Exception e)
            {
                m_error = e.Message;
            }
            m_done = true;
        }

        async Task Request(string url, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
                if (postData != null)
                {
                    request.Content = new ByteArrayContent(postData);
                    if (headers == null || !ContainsKey(headers, "Content-Type"))
                    {
                        request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
                    }
                }
                if (headers != null)
                {
                    foreach (KeyValuePair<string, string> h in headers)
                    {
                        if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
                        {
                            request.Content.Headers.Remove(h.Key);
                            request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                    }
                }
                using (HttpResponseMessage response = await s_client.SendAsync(request, m_cancel.Token))
                {
                    byte[] body = await response.Content.ReadAsByteArrayAsync(m_cancel.Token);
                    lock (m_responseHeaders)
                    {
                        m_responseHeaders["STATUS"] = "HTTP/" + response.Version.ToString(2) + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
                        foreach (KeyValuePair<string, IEnumerable<string>> h in response.Headers)
                        {
                            m_responseHeaders[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                        }
                        foreach (KeyValuePair<string, IEnumerable<string>> h in response.Content.Headers)
                        {
                            m_responseHeaders[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                        }
                    }
                    m_bytes = body;
                    if (!response.IsSuccessStatusCode)
                    {
                        m_error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (Exception e)
            {
                m_error = e is OperationCanceledException && m_cancel.IsCancellationRequested ? "Request aborted" : e.Message;
            }
            m_done = true;
        }

        static bool ContainsKey(Dictionary<string, string> headers, string key)
        {
            foreach (string k in headers.Keys)
            {
                if (string.Equals(k, key, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        public string url
        {
            get { return m_url; }
        }

        public bool isDone
        {
            get { return m_done; }
        }

        /// <summary>
        /// Only ever 0 or 1, switching when the request finishes, whereas Unity's progress rises
        /// during the download; uploadProgress below behaves the same way.
        /// </summary>
        public float progress
        {
            get { return m_done ? 1f : 0f; }
        }

        public float uploadProgress
        {
            get { return m_done ? 1f : 0f; }
        }

        /// The response body; empty until the request is done.
        public byte[] bytes
        {
            get { return m_done ? m_bytes : new byte[0]; }
        }

        public string text
        {
            get
            {
                byte[] b = bytes;
                int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(b, skip, b.Length - skip);
            }
        }

        /// Null on success; the HTTP status ("404 Not Found") or the failure's message otherwise.
        public string error
        {
            get { return m_done ? m_error : null; }
        }

        public Dictionary<string, string> responseHeaders
        {
            get
            {
                lock (m_responseHeaders)
                {
                    return m_done ? new Dictionary<string, string>(m_responseHeaders) : new Dictionary<string, string>();
                }
            }
        }

        /// A new texture decoded from the body (a blank 2x2 one when the body is no image).
        public Texture2D texture
        {
            get
            {
                Texture2D tex = new Texture2D(2, 2);
                tex.LoadImage(bytes);
                return tex;
            }
        }

        public void LoadImageIntoTexture(Texture2D tex)
        {
            tex.LoadImage(bytes);
        }

        public void Dispose()
        {
            if (!m_done)
            {
                m_cancel.Cancel();
            }
        }

        public static string EscapeURL(string s)
        {
            return HttpUtility.UrlEncode(s, Encoding.UTF8);
        }

        public static string UnEscapeURL(string s)
        {
            return HttpUtility.UrlDecode(s, Encoding.UTF8);
        }
    }

    public sealed class WWWForm
    {
        readonly List<string> m_names = new List<string>();
        readonly List<byte[]> m_values = new List<byte[]>();
        readonly List<string> m_fileNames = new List<string>();
        readonly List<string> m_types = new List<string>();
        readonly string m_boundary = "----------" + Guid.NewGuid().ToString("N");
        bool m_multipart;

        public void AddField(string fieldName, string value)
        {
            AddField(fieldName, value, Encoding.UTF8);
        }

        public void AddField(string fieldName, string value, Encoding e)
        {
            // The charset label always says utf-8, whatever encoding e is, while Unity labels the
            // field with the name of the encoding passed in.
            Add(fieldName, e.GetBytes(value ?? string.Empty), null, "text/plain; charset=\"utf-8\"");
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public void AddBinaryData(string fieldName, byte[] contents)
        {
            AddBinaryData(fieldName, contents, null, null);
        }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName)
        {
            AddBinaryData(fieldName, contents, fileName, null);
        }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            m_multipart = true;
            Add(fieldName, contents ?? new byte[0], fileName ?? "file.dat", mimeType ?? "application/octet-stream");
        }

        void Add(string name, byte[] value, string fileName, string type)
        {
            m_names.Add(name);
            m_values.Add(value);
            m_fileNames.Add(fileName);
            m_types.Add(type);
        }

        public Dictionary<string, string> headers
        {
            get
            {
                Dictionary<string, string> h = new Dictionary<string, string>();
                h["Content-Type"] = m_multipart ? "multipart/form-data; boundary=" + m_boundary : "application/x-www-form-urlencoded";
                return h;
            }
        }

        public byte[] data
        {
            get
            {
                MemoryStream s = new MemoryStream();
                if (!m_multipart)
                {
                    for (int i = 0; i < m_names.Count; i++)
                    {
                        Write(s, (i > 0 ? "&" : string.Empty) + WWW.EscapeURL(m_names[i]) + "=" + HttpUtility.UrlEncode(m_values[i]));
                    }
                    return s.ToArray();
                }
                for (int i = 0; i < m_names.Count; i++)
                {
                    Write(s, "--" + m_boundary + "\r\n");
                    if (m_fileNames[i] == null)
                    {
                        Write(s, "Content-Type: " + m_types[i] + "\r\n");
                        Write(s, "Content-disposition: form-data; name=\"" + m_names[i] + "\"\r\n\r\n");
                    }
                    else
                    {
                        Write(s, "Content-disposition: form-data; name=\"" + m_names[i] + "\"; filename=\"" + m_fileNames[i] + "\"\r\n");
                        Write(s, "Content-Type: " + m_types[i] + "\r\n\r\n");
                    }
                    s.Write(m_values[i], 0, m_values[i].Length);
                    Write(s, "\r\n");
                }
                Write(s, "--" + m_boundary + "--\r\n");
                return s.ToArray();
            }
        }

        static void Write(MemoryStream s, string text)
        {
            byte[] b = Encoding.UTF8.GetBytes(text);
            s.Write(b, 0, b.Length);
        }
    }
}
