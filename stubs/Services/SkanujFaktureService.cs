// Stand-in for the skanujfakture.pl document scanning service, which can't be reached here. It
// "scans" an uploaded file by reading it as the service's document JSON. An account has no
// payment plan unless a test's own call to AddPaymentPlan gives it one.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace StandIn.Services
{
    /// <summary>
    /// Answers each request from state kept in memory: a wrong Authorization header gives 401,
    /// uploads get 402 until AddPaymentPlan is called, every accepted upload gets the next id from
    /// 1 whatever company its path names, and a checked document reads as being processed on its
    /// first check and as scanned on each later one.
    /// </summary>
    public class SkanujFaktureService : StandInService
    {
        private readonly string authorization;
        private readonly string[] nips;
        private readonly List<KeyValuePair<string, int>> documents = new List<KeyValuePair<string, int>>();
        private bool paymentPlan;

        /// <summary>
        /// One account with a company for each nip, numbered from 1.
        /// </summary>
        public SkanujFaktureService(string address, string login, string password, params string[] nips) : base(address)
        {
            this.authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(login + ":" + password));
            this.nips = nips;
        }

        public void AddPaymentPlan()
        {
            lock (this)
            {
                this.paymentPlan = true;
            }
        }

        private static string Error(int status, string message, string detailMessage)
        {
            return Json(new { message, detailMessage, status });
        }

        protected override (int Status, string Json) Answer(Request request)
        {
            // The client joins "SFApi/" and "/users/...", so paths come with a doubled slash.
            var path = request.Path;
            var parts = path.StartsWith("/SFApi/") ? path.Substring(7).Trim('/').Split('/') : new string[0];
            int company;

            if (request.Headers["Authorization"] != this.authorization)
            {
                return (401, Error(401, "Unauthorized", "Nieprawidłowy login lub hasło"));
            }
            else if (request.Method == "GET" && string.Join("/", parts) == "users/currentUser/companies")
            {
                return (200, Json(this.nips.Select((nip, i) => new { company = new { id = i + 1, contractor = new { nip } }, isGuest = false })));
            }
            else if (parts.Length != 3 || parts[0] != "companies" || parts[2] != "documents" || !int.TryParse(parts[1], out company) || company < 1 || company > this.nips.Length)
            {
                return (404, Error(404, "Not Found", "Nie znaleziono: " + path));
            }
            else if (request.Method == "POST")
            {
                if (!this.paymentPlan)
                {
                    return (402, Error(402, "Payment Required", "Nie masz w tej chwili aktywnego planu płatności!"));
                }

                this.documents.Add(new KeyValuePair<string, int>(request.ReadFile(), 0));
                return (200, Json(new { documents = 1, uploadedDocuments = 1, documentIdList = new[] { this.documents.Count } }));
            }
            else if (int.TryParse(request.Query["checkDocumentIds"], out var id) && id >= 1 && id <= this.documents.Count)
            {
                var upload = this.documents[id - 1];
                this.documents[id - 1] = new KeyValuePair<string, int>(upload.Key, upload.Value + 1);
                var document = ReadObject(upload.Key) ?? new JObject();
                document["id"] = id.ToString();
                document["documentStatus"] = JObject.FromObject(new { name = upload.Value == 0 ? "przetwarzany" : "zeskanowany" });
                return (200, Json(new[] { document }));
            }
            else
            {
                return (200, "[]");
            }
        }
    }
}
