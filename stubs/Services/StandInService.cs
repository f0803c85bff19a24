// Stand-in service base: a small HTTP server (HttpListener) on a loopback address, which the
// Scanye and skanujfakture.pl stand-ins answer on. It is no part of either real service.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Script.Serialization;

namespace StandIn.Services
{
    public abstract class StandInService : IDisposable
    {
        protected static readonly JavaScriptSerializer Json = new JavaScriptSerializer();

        private readonly HttpListener listener = new HttpListener();

        protected StandInService(string address)
        {
            this.listener.Prefixes.Add(address.TrimEnd('/') + "/");
        }

        public void Start()
        {
            this.listener.Start();
            new Thread(this.Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            this.listener.Close();
        }

        protected abstract void Answer(HttpListenerRequest request, HttpListenerResponse response);

        private void Serve()
        {
            while (this.listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = this.listener.GetContext();
                }
                catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException || ex is InvalidOperationException)
                {
                    return;
                }

                ThreadPool.QueueUserWorkItem(o =>
                {
                    try
                    {
                        lock (this)
                        {
                            this.Answer(context.Request, context.Response);
                        }
                    }
                    catch (Exception ex)
                    {
                        Reply(context.Response, 500, Json.Serialize(new { message = ex.Message }));
                    }
                    finally
                    {
                        context.Response.Close();
                    }
                });
            }
        }

        protected static void Reply(HttpListenerResponse response, int status, string json)
        {
            var bytes = Encoding.UTF8.GetBytes(json);
            response.StatusCode = status;
            response.ContentType = "application/json; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        protected static string ReadText(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// The content of the multipart part named "file", as text; null when there is none.
        /// </summary>
        protected static string ReadFile(HttpListenerRequest request)
        {
            var boundary = "--" + request.ContentType?.Split(new[] { "boundary=" }, StringSplitOptions.None)[1].Trim('"');
            byte[] body;
            using (var memory = new MemoryStream())
            {
                request.InputStream.CopyTo(memory);
                body = memory.ToArray();
            }

            // Latin-1 keeps every byte as one character, so the part's bytes come back unchanged.
            var latin1 = Encoding.GetEncoding("ISO-8859-1");
            foreach (var part in latin1.GetString(body).Split(new[] { boundary }, StringSplitOptions.None))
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

        /// <summary>
        /// The JSON object in text, or null when text is no JSON object.
        /// </summary>
        protected static System.Collections.Generic.Dictionary<string, object> ReadObject(string text)
        {
            try
            {
                return Json.DeserializeObject(text ?? "") as System.Collections.Generic.Dictionary<string, object>;
            }
            catch (ArgumentException)
            {
                return null;
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }
    }
}
