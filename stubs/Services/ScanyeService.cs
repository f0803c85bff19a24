// Stand-in for the Scanye service (sign-in, upload and recognition, and the web app's integration),
// which can't be reached here. It "recognizes" an uploaded file by reading it as the service's
// invoice JSON. An account has no subscription unless a test's own call to Subscribe gives it one.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace StandIn.Services
{
    public class ScanyeService : StandInService
    {
        private static readonly string[] invoiceMembers = { "invoiceNo", "dates", "accounting", "payee", "payer", "currency", "amountsPerRate", "amounts" };

        private readonly string login;
        private readonly string password;
        private readonly string apiKey = Guid.NewGuid().ToString("N");
        private readonly List<string> invoices = new List<string>();
        private readonly Dictionary<string, KeyValuePair<string, int>> uploads = new Dictionary<string, KeyValuePair<string, int>>();
        private readonly Dictionary<string, bool> integrations = new Dictionary<string, bool>();
        private bool subscribed;

        /// <summary>
        /// One account; the invoices it holds are the JSON files in invoicesFolder, if given.
        /// </summary>
        public ScanyeService(string address, string login, string password, string invoicesFolder = null) : base(address)
        {
            this.login = login;
            this.password = password;
            if (invoicesFolder != null)
            {
                this.invoices.AddRange(Directory.GetFiles(invoicesFolder, "*.json").OrderBy(o => o).Select(File.ReadAllText).Where(IsInvoice));
            }
        }

        public void Subscribe()
        {
            lock (this)
            {
                this.subscribed = true;
            }
        }

        private static bool IsInvoice(string json)
        {
            return ReadObject(json)?.Keys.Any(invoiceMembers.Contains) == true;
        }

        protected override void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            var path = request.Url.AbsolutePath.TrimEnd('/');
            var id = path.Split('/').Last();

            if (request.HttpMethod == "POST" && path == "/auth/log-in")
            {
                var credentials = ReadObject(ReadText(request));
                if (credentials != null && Equals(credentials["login"], this.login) && Equals(credentials["password"], this.password))
                {
                    Reply(response, 200, Json.Serialize(new { apiKey = this.apiKey }));
                }
                else
                {
                    Reply(response, 401, Json.Serialize(new { message = "Unauthorized" }));
                }
            }
            else if (request.HttpMethod == "GET" && path == "" && request.QueryString["integration"] != null)
            {
                // The web app: opening it for an integration hands over the account's invoices.
                var integration = request.QueryString["integration"].Split(':')[0];
                var known = this.integrations.ContainsKey(integration);
                if (known)
                {
                    this.integrations[integration] = true;
                }

                Reply(response, known ? 200 : 404, Json.Serialize(new { integration, status = known ? "COMPLETED" : "UNKNOWN" }));
            }
            else if (request.Headers["Authorization"] != "Scanye " + this.apiKey)
            {
                Reply(response, 401, Json.Serialize(new { message = "Unauthorized" }));
            }
            else if (request.HttpMethod == "POST" && path == "/invoices")
            {
                if (!this.subscribed)
                {
                    Reply(response, 402, Json.Serialize(new { message = "Payment Required" }));
                    return;
                }

                var upload = Guid.NewGuid().ToString("N");
                this.uploads[upload] = new KeyValuePair<string, int>(ReadFile(request), 0);
                Reply(response, 200, Json.Serialize(new { ids = new[] { upload } }));
            }
            else if (request.HttpMethod == "GET" && path.StartsWith("/invoices/") && this.uploads.ContainsKey(id))
            {
                var upload = this.uploads[id];
                this.uploads[id] = new KeyValuePair<string, int>(upload.Key, upload.Value + 1);
                if (upload.Value == 0)
                {
                    Reply(response, 200, Json.Serialize(new { id, status = "RUNNING" }));
                }
                else if (IsInvoice(upload.Key))
                {
                    if (upload.Value == 1)
                    {
                        this.invoices.Add(upload.Key);
                    }

                    Reply(response, 200, "{\"id\":" + Json.Serialize(id) + ",\"status\":\"SUCCESS\",\"data\":" + upload.Key + "}");
                }
                else
                {
                    Reply(response, 200, Json.Serialize(new { id, status = "ERROR" }));
                }
            }
            else if (request.HttpMethod == "POST" && path == "/integrations")
            {
                var integration = Guid.NewGuid().ToString("N");
                this.integrations[integration] = false;
                Reply(response, 200, Json.Serialize(new { id = integration, status = "ACTIVE" }));
            }
            else if (request.HttpMethod == "GET" && path.StartsWith("/integrations/") && this.integrations.ContainsKey(id))
            {
                Reply(response, 200, this.integrations[id]
                    ? Json.Serialize(new { id, status = "COMPLETED", data = "[" + string.Join(",", this.invoices) + "]" })
                    : Json.Serialize(new { id, status = "ACTIVE" }));
            }
            else
            {
                Reply(response, 404, Json.Serialize(new { message = "Not Found" }));
            }
        }
    }
}
