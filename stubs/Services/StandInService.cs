// Stand-in service base: a small HTTP/1.1 server on a loopback address (TcpListener; Mono's
// HttpListener refuses a POST without a body), which the Scanye and skanujfakture.pl stand-ins
// answer on. It is no part of either real service.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIn.Services
{
    public abstract class StandInService : IDisposable
    {
        private readonly TcpListener listener;

        private readonly List<TcpClient> clients = new List<TcpClient>();

        protected StandInService(string address)
        {
            var uri = new Uri(address);
            this.listener = new TcpListener(IPAddress.Parse(uri.Host), uri.Port);
        }

        public void Start()
        {
            this.listener.Start();
            new Thread(this.Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            this.listener.Stop();
            lock (this.clients)
            {
                this.clients.ForEach(o => o.Close());
            }
        }

        /// <summary>
        /// The status and JSON body that answer a request.
        /// </summary>
        protected abstract (int Status, string Json) Answer(Request request);

        private void Serve()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = this.listener.AcceptTcpClient();
                }
                catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException || ex is InvalidOperationException)
                {
                    return;
                }

                lock (this.clients)
                {
                    this.clients.Add(client);
                }

                ThreadPool.QueueUserWorkItem(o => this.Talk(client));
            }
        }

        /// <summary>
        /// Answers the requests of one connection until the client closes it.
        /// </summary>
        private void Talk(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                try
                {
                    for (var request = Request.Read(stream); request != null; request = Request.Read(stream))
                    {
                        (int Status, string Json) answer;
                        lock (this)
                        {
                            answer = this.Answer(request);
                        }

                        var body = Encoding.UTF8.GetBytes(answer.Json);
                        var head = $"HTTP/1.1 {answer.Status} {(HttpStatusCode)answer.Status}\r\nContent-Type: application/json; charset=utf-8\r\nContent-Length: {body.Length}\r\n\r\n";
                        stream.Write(Encoding.ASCII.GetBytes(head), 0, head.Length);
                        stream.Write(body, 0, body.Length);
                    }
                }
                catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
                {
                }
            }
        }

        protected static string Json(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        /// <summary>
        /// The JSON object in text, or null when text is no JSON object.
        /// </summary>
        protected static JObject ReadObject(string text)
        {
            try
            {
                return JToken.Parse(text ?? "") as JObject;
            }
            catch (JsonReaderException)
            {
                return null;
            }
        }

        protected class Request
        {
            public string Method { get; private set; }

            public string Path { get; private set; }

            public NameValueCollection Query { get; private set; }

            public NameValueCollection Headers { get; } = new NameValueCollection();

            public byte[] Body { get; private set; }

            public string Text => Encoding.UTF8.GetString(this.Body).TrimStart('\uFEFF');

            internal static Request Read(Stream stream)
            {
                var head = new StringBuilder();
                while (!head.ToString().EndsWith("\r\n\r\n"))
                {
                    var next = stream.ReadByte();
                    if (next < 0)
                    {
                        return head.Length == 0 ? null : throw new IOException("The request ended early");
                    }

                    head.Append((char)next);
                }

                var lines = head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                var target = lines[0].Split(' ')[1];
                var request = new Request
                {
                    Method = lines[0].Split(' ')[0],
                    Path = target.Split('?')[0],
                    Query = new NameValueCollection()
                };
                foreach (var pair in target.Contains("?") ? target.Substring(target.IndexOf('?') + 1).Split('&') : new string[0])
                {
                    request.Query[Uri.UnescapeDataString(pair.Split('=')[0])] = Uri.UnescapeDataString(pair.Substring(pair.IndexOf('=') + 1));
                }

                foreach (var line in lines.Skip(1))
                {
                    request.Headers[line.Substring(0, line.IndexOf(':'))] = line.Substring(line.IndexOf(':') + 1).Trim();
                }

                request.Body = new byte[int.Parse(request.Headers["Content-Length"] ?? "0")];
                for (var read = 0; read < request.Body.Length;)
                {
                    var count = stream.Read(request.Body, read, request.Body.Length - read);
                    read += count > 0 ? count : throw new IOException("The request ended early");
                }

                return request;
            }

            /// <summary>
            /// The content of the multipart part named "file", as text; null when there is none.
            /// </summary>
            public string ReadFile()
            {
                var boundary = "--" + Regex.Match(this.Headers["Content-Type"] ?? "", "boundary=\"?([^\";]+)").Groups[1].Value;

                // Latin-1 keeps every byte as one character, so the part's bytes come back unchanged.
                var latin1 = Encoding.GetEncoding("ISO-8859-1");
                foreach (var part in latin1.GetString(this.Body).Split(new[] { boundary }, StringSplitOptions.None))
                {
                    var headersEnd = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                    if (headersEnd > 0 && Regex.IsMatch(part.Substring(0, headersEnd), @"[; ]name=""?file""?(;|\r|$)", RegexOptions.Multiline))
                    {
                        var content = part.Substring(headersEnd + 4);
                        content = content.EndsWith("\r\n") ? content.Substring(0, content.Length - 2) : content;
                        return Encoding.UTF8.GetString(latin1.GetBytes(content)).TrimStart('\uFEFF');
                    }
                }

                return null;
            }
        }
    }
}
