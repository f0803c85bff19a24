// Stand-in for the Scanye service (sign-in, upload and recognition, and the web app's integration),
// which can't be reached here. It "recognizes" an uploaded file by reading it as the service's
// invoice JSON. An account has no subscription unless a test's own call to Subscribe gives it one.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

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
            return ReadObject(json)?.Properties().Any(o => invoiceMembers.Contains(o.Name)) == true;
        }

        protected override (int Status, string Json) Answer(Request request)
        {
            var path = request.Path.TrimEnd('/');
            var id = path.Split('/').Last();

            if (request.Method == "POST" && path == "/auth/log-in")
            {
                var credentials = ReadObject(request.Text);
                if (credentials != null && (string)credentials["login"] == this.login && (string)credentials["password"] == this.password)
                {
                    return (200, Json(new { apiKey = this.apiKey }));
                }
                else
                {
                    return (401, Json(new { message = "Unauthorized" }));
                }
            }
            else if (request.Method == "GET" && path == "" && request.Query["integration"] != null)
            {
                // The web app: opening it for an integration hands over the account's invoices.
                var integration = request.Query["integration"].Split(':')[0];
                var known = this.integrations.ContainsKey(integration);
                if (known)
                {
                    this.integrations[integration] = true;
                }

                return (known ? 200 : 404, Json(new { integration, status = known ? "COMPLETED" : "UNKNOWN" }));
            }
            else if (request.Headers["Authorization"] != "Scanye " + this.apiKey)
            {
                return (401, Json(new { message = "Unauthorized" }));
            }
            else if (request.Method == "POST" && path == "/invoices")
            {
                if (!this.subscribed)
                {
                    return (402, Json(new { message = "Payment Required" }));
                }

                var upload = Guid.NewGuid().ToString("N");
                this.uploads[upload] = new KeyValuePair<string, int>(request.ReadFile(), 0);
                return (200, Json(new { ids = new[] { upload } }));
            }
            else if (request.Method == "GET" && path.StartsWith("/invoices/") && this.uploads.ContainsKey(id))
            {
                var upload = this.uploads[id];
                this.uploads[id] = new KeyValuePair<string, int>(upload.Key, upload.Value + 1);
                if (upload.Value == 0)
                {
                    return (200, Json(new { id, status = "RUNNING" }));
                }
                else if (IsInvoice(upload.Key))
                {
                    if (upload.Value == 1)
                    {
                        this.invoices.Add(upload.Key);
                    }

                    return (200, "{\"id\":" + Json(id) + ",\"status\":\"SUCCESS\",\"data\":" + upload.Key + "}");
                }
                else
                {
                    return (200, Json(new { id, status = "ERROR" }));
                }
            }
            else if (request.Method == "POST" && path == "/integrations")
            {
                var integration = Guid.NewGuid().ToString("N");
                this.integrations[integration] = false;
                return (200, Json(new { id = integration, status = "ACTIVE" }));
            }
            else if (request.Method == "GET" && path.StartsWith("/integrations/") && this.integrations.ContainsKey(id))
            {
                return (200, this.integrations[id]
                    ? Json(new { id, status = "COMPLETED", data = "[" + string.Join(",", this.invoices) + "]" })
                    : Json(new { id, status = "ACTIVE" }));
            }
            else
            {
                return (404, Json(new { message = "Not Found" }));
            }
        }
    }
}
