// Stand-in for the HTTP request library (HTTP.Request, HTTP.Response): real HTTP through HttpClient,
// sent on a background task; isDone turns true when the answer (or the failure) is in.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace HTTP
{
    public class Request
    {
        static readonly HttpClient s_client = new HttpClient();

        public string method;
        public Uri uri;
        public byte[] bytes;
        public Response response;
        /// What went wrong when no answer came (the request failed to connect or send).
        public Exception exception;

        readonly List<KeyValuePair<string, string>> m_headers = new List<KeyValuePair<string, string>>();
        volatile bool m_done;

        public Request(string method, string uri)
            : this(method, uri, null)
        {
        }

        public Request(string method, string uri, byte[] bytes)
        {
            this.method = method;
            this.uri = new Uri(uri);
            this.bytes = bytes;
        }

        public bool isDone
        {
            get { return m_done; }
        }

        public void AddHeader(string name, string value)
        {
            m_headers.Add(new KeyValuePair<string, string>(name, value));
        }

        public void Send()
        {
            m_done = false;
            response = null;
            exception = null;
            UnityEngine.Engine.TrackRequest(Task.Run(new Action(Run)));
        }

        void Run()
        {
            try
            {
                using (HttpRequestMessage msg = new HttpRequestMessage(new HttpMethod(method.ToUpperInvariant()), uri))
                {
                    if (bytes != null)
                    {
                        msg.Content = new ByteArrayContent(bytes);
                    }
                    foreach (KeyValuePair<string, string> h in m_headers)
                    {
                        if (!msg.Headers.TryAddWithoutValidation(h.Key, h.Value) && msg.Content != null)
                        {
                            msg.Content.Headers.Remove(h.Key);
                            msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                    }
                    using (HttpResponseMessage answer = s_client.SendAsync(msg).GetAwaiter().GetResult())
                    {
                        response = new Response(answer);
                    }
                }
            }
            catch (Exception e)
            {
                exception = e;
            }
            finally
            {
                m_done = true;
            }
        }
    }

    public class Response
    {
        public int status;
        public string message;
        public byte[] bytes;
        public Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        internal Response(HttpResponseMessage answer)
        {
            status = (int)answer.StatusCode;
            message = answer.ReasonPhrase;
            bytes = answer.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
            foreach (KeyValuePair<string, IEnumerable<string>> h in answer.Headers)
            {
                headers[h.Key] = string.Join(", ", h.Value);
            }
            foreach (KeyValuePair<string, IEnumerable<string>> h in answer.Content.Headers)
            {
                headers[h.Key] = string.Join(", ", h.Value);
            }
        }

        public string Text
        {
            get { return Encoding.UTF8.GetString(bytes); }
        }

        public string GetHeader(string name)
        {
            string value;
            return headers.TryGetValue(name, out value) ? value : string.Empty;
        }
    }
}
