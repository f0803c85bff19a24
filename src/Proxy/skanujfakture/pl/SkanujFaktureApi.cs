/*
 * Implements IApi against the skanujfakture.pl REST service. Login stores credentials and makes
 * one request to test them. Recognize finds the company by tax ID, uploads the file, then polls
 * the document until its status reaches one of two names. Every request carries a Basic
 * Authorization header built from the stored login and password, so Login must run before the
 * other calls, and Logout clears the credentials. PostFile blocks on the async multipart upload
 * and unwraps its exceptions, while Get is synchronous. Both log the request and the reply through
 * Log when Diagnostics is on.
 */
using System;
using System.Net;
using System.IO;
using System.Threading.Tasks;
using System.Linq;
using System.Net.Http;
using System.Runtime.Serialization.Json;
using System.Windows.Forms;
using IronOcr;
using WeldeRia.MK.Ocr.Proxy.Generic;
using WeldeRia.MK.Ocr.Proxy.skanujfakture.pl.Model;
using WeldeRia.MK.Ocr.Proxy.Generic.Model;
using Company = WeldeRia.MK.Ocr.Proxy.skanujfakture.pl.Model.Company;
using Document = WeldeRia.MK.Ocr.Proxy.skanujfakture.pl.Model.Document;

namespace WeldeRia.MK.Ocr.Proxy.skanujfakture.pl
{
    public class SkanujFaktureApi : IApi
	{
		public SkanujFaktureApi()
		{
			// This assignment sets the process-wide protocol list to TLS 1.2 only, which affects
			// every other HttpWebRequest in the application as well.
			System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
			this.Options = new Options();
		}

		public Options Options { get; private set; }

		protected string UserLogin { get; private set; }
        private string Password { get; set; }

		public string Url
		{
			get
			{
                // The configured base URL overrides the default; method paths are appended to it
                // by plain concatenation.
                return System.Configuration.ConfigurationManager.AppSettings["SkanujFaktureApi.Url"] ?? "https://skanujfakture.pl:8443/SFApi/";
			}
		}

		public Generic.Formatters.FormattersCollection Formatters
		{
			get
			{
				// Each read returns a new empty collection, so formatters added to it are not
				// kept.
				return new Generic.Formatters.FormattersCollection();
			}
		}

		public bool Diagnostics
		{
			get { return this.Options.Diagnostics; }
			set { this.Options.Diagnostics = value; }
		}

		private string Authorization
		{
			get
			{
				// Read on every request, so after Logout the header is built from null
				// credentials.
				return "Basic " + Extensions.Base64Encode(this.UserLogin + ":" + this.Password);
			}
		}

		/// <summary>
		/// Throws OcrException when none of the account's companies has the given NIP. The file is
		/// uploaded as a single purchase document, and the first returned ID is then polled.
		/// </summary>
		public LedgerEntry[] Recognize(string fileName, string nip, string uid) {
			var companies = Get<CompanyEntity[]>("/users/currentUser/companies");
			var company = companies.FirstOrDefault((p) => p.Company.Contractor.Nip == nip)?.Company;

			if (company == null)
			{
				throw new OcrException("Nie można odnaleźć firmy w systemie skanujfakture.pl o identyfikatorze NIP: " + nip);
			}

            var response = PostFile<UploadDocumentsResponse>($"/companies/{company.Id}/documents?singleDocument=true&sale=false", fileName);
            var attempt = 30;
            // The post-decrement runs the body 30 times, sleeping one second after each miss.
            // After about 30 seconds plus request time, the method returns null instead of
            // throwing.
            while (attempt-- > 0) {
                var documents = Get<Document[]>($"/companies/{company.Id}/documents?checkDocumentIds={response.DocumentIdList.First()}");
                if (documents != null) {
                    // Only the last document in the reply is examined; the match is on one of two
                    // exact status names.
                    var document = documents.LastOrDefault();
                    if (document != null) {
                        if (document.DocumentStatus?.Name == "do weryfikacji" || document.DocumentStatus?.Name == "zeskanowany") {
                            return new LedgerEntry[] { document.CreateDocument() };
                        }
                    }
                }

                System.Threading.Thread.Sleep(1000);
            }
            return null;
        }

		public bool Login(string userLogin, string password)
		{
			this.UserLogin = userLogin;
            this.Password = password;
            // The companies request runs immediately and its result is discarded. A rejected login
            // surfaces as the WebException from Get, so true is returned only when the request
            // succeeds, while the credentials stay assigned either way.
            new Action(() =>
            {
                var companies = Get<CompanyEntity[]>("/users/currentUser/companies");
            }).Invoke();
            return true;
		}

		public bool Logout()
		{
			this.UserLogin = null;
            this.Password = null;
			return true;
		}

		private T PostFile<T>(string method, string fileName) {

			try
			{
				this.Log(" -> POST " + method + " {" + fileName + "}");
				// Blocking on Result wraps any failure in AggregateException, which the catch
				// below unwraps so callers get OcrException or PaymentRequiredException directly.
				var result = this.PostFileAsync<T>(method, fileName).Result;
				this.Log(" <- " + result.WriteObject<T>());
				return result;
			}
			catch (AggregateException aex) //Thrown by Task.Result
			{
				//As per https://msdn.microsoft.com/en-us/library/dd997415.aspx#Anchor_8
				//If async method has return statement than this is where they will be surfaced 
				var innerEx = aex.Flatten().InnerExceptions.FirstOrDefault();
				//If there is something to show, show it and overlook origonal (irrelevant) aggregated exception
				if (innerEx != null)
				{
					throw innerEx;
				}
				else
				{
					throw;
				}
			}
		}

		private async Task<T> PostFileAsync<T>(string method, string fileName)
		{
			if (method == null)
			{
				throw new ArgumentNullException("method");
			}

			// The same random boundary is given to both the request Content-Type and the multipart
			// content, so the body's part separators match the header.
			string boundary = "----" + Guid.NewGuid().ToString();

			HttpWebRequest request = (HttpWebRequest) WebRequest.Create(this.Url + method);
			request.Method = "POST";
            request.Headers.Add("Authorization", this.Authorization);
			request.ContentType = "multipart/form-data; boundary=" + boundary;

			using (Stream fileStream = File.OpenRead(fileName))
			{
				try
				{
					using (MultipartFormDataContent content = new MultipartFormDataContent(boundary))
					{
						content.Headers.ContentType.MediaType = "multipart/form-data";
						content.Add(new StreamContent(fileStream), "file", Path.GetFileName(fileName));

						// The whole multipart body, including the file, is buffered in memory
						// before it is written to the request stream.
						var requestBody = await content.ReadAsByteArrayAsync();
						using (Stream requestStream = request.GetRequestStream())
						{
							requestStream.Write(requestBody, 0, requestBody.Length);
						}

						WebResponse webResponse = request.GetResponse();
						return webResponse.ReadObject<T>();
					}
				}
				catch (WebException wex)
				{
					try
					{
						// A failure with no response (for example a connection error) keeps its own
						// message.
						if (wex.Response == null)
						{
							throw new OcrException(wex.Message, wex);
						}
						// The error response body is parsed as Error. One specific detail message
						// becomes PaymentRequiredException, and any other becomes OcrException
						// carrying the detail message.
						var error = wex.Response.ReadObject<Error>();
						if (error.DetailMessage == "Nie masz w tej chwili aktywnego planu płatności!")
						{
							throw new PaymentRequiredException(error.DetailMessage);
						}
						throw new OcrException(error.DetailMessage, wex);
					}
					catch
					{
						throw;
					}
				}
			}
		}

		private T Get<T>(string method, object parameters = null)
		{
			if (method == null)
			{
				throw new ArgumentNullException("method");
			}

			this.Log(" -> GET " + method);

			HttpWebRequest request = (HttpWebRequest) WebRequest.Create(this.Url + method);
			request.Method = "GET";
            request.Headers.Add("Authorization", this.Authorization);

			// GetResponse throws WebException for error statuses, and Get lets it propagate
			// without the OcrException conversion that the upload path does.
			WebResponse webResponse = request.GetResponse();
			var result = webResponse.ReadObject<T>();
			this.Log(" <- " + result.WriteObject<T>());
			return result;
		}

		private void Log(string message) {
			if (this.Diagnostics) {
				// The log file is opened, appended and closed for each message, and each line is
				// stamped with local time.
				using (StreamWriter sw = File.AppendText(@"C:\MK\Raporty\OCR-API.log")) {
					sw.WriteLine(DateTime.Now.ToString() + " " + message);
				}
			}
		}
	}
}
