/*
 * Client for the OCR service's REST API, with HttpWebRequest for every call and ReadObject to
 * parse the replies. Login stores an API key, and Get, PostFile and both Post overloads put it in
 * the Authorization header. Recognize uploads a file, polls the invoice until it finishes and
 * hands the result to Invoice.CreateDocument. The obsolete Integration method instead opens a
 * browser session and waits for invoices on a background worker while a modal form is shown.
 */
using WeldeRia.MK.Ocr.Proxy.Generic;
using WeldeRia.MK.Ocr.Proxy.Generic.Browser;
using WeldeRia.MK.Ocr.Proxy.Generic.Formatters;
using WeldeRia.MK.Ocr.Proxy.Generic.Model;
using WeldeRia.MK.Ocr.Proxy.Scanye.Model;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;

namespace WeldeRia.MK.Ocr.Proxy.Scanye
{
    /// <summary>
    /// https://api.scanye.pl/apidoc/swagger.html
    /// </summary>
    public class ScanyeApi : IApi
    {
        /// <summary>
        /// Base address from the ScanyeApi.Url app setting, with a built-in default. Method paths
        /// that start with "/" are appended directly, so a trailing slash here would double it.
        /// </summary>
        public virtual String Url
        {
            get
            {
                return System.Configuration.ConfigurationManager.AppSettings["ScanyeApi.Url"] ?? "https://api.scanye.pl";
            }
        }

        /// <summary>
        /// Web app address that Integration opens in the browser. It is read and can be overridden
        /// the same way as Url.
        /// </summary>
        protected virtual String Web
        {
            get
            {
                return System.Configuration.ConfigurationManager.AppSettings["ScanyeApi.Web"] ?? "https://app.scanye.pl";
            }
        }

        public Boolean Diagnostics { get; set; }

        /// <summary>
        /// Key from the last successful Login, cleared by Logout and at the start of each Login.
        /// While it is null, Post sends no Authorization header.
        /// </summary>
        private String ApiKey { get; set; }

        /// <summary>
        /// Returns a new, empty collection on every read.
        /// </summary>
        public FormattersCollection Formatters
        {
            get
            {
                return new FormattersCollection()
                {
                    
                };
            }
        }

        public Options Options
        {
            get;
            private set;
        }

        public ScanyeApi()
        {
            Options = new Options();
        }

        /// <summary>
        /// Returns true only when the service hands back a non-empty key. A null or empty argument
        /// throws ArgumentNullException. A 401 or 403 reply returns false, any other WebException
        /// is rethrown, and a failed attempt leaves ApiKey null.
        /// </summary>
        public Boolean Login(String userLogin, String password)
        {
            if (String.IsNullOrEmpty(userLogin))
            {
                throw new ArgumentNullException("userLogin");
            }

            if (String.IsNullOrEmpty(password))
            {
                throw new ArgumentNullException("password");
            }

            try
            {
                // Important
                ApiKey = null;

                // Because ApiKey was cleared just above, Post sends no Authorization header, so a
                // key from an earlier session is not sent along with the credentials.
                var loginResponse = Post<LoginRequest, LoginResponse>("/auth/log-in",
                    new LoginRequest()
                    {
                        Login = userLogin,
                        Password = password
                    });

                if (loginResponse != null && !String.IsNullOrEmpty(loginResponse.ApiKey))
                {
                    ApiKey = loginResponse.ApiKey;

                    return true;
                }

                return false;
            }
            catch (WebException ex)
            {
                var response = ex.Response as HttpWebResponse;

                if (response?.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return false;
                }

                if (response?.StatusCode == HttpStatusCode.Forbidden)
                {
                    return false;
                }
                   
                throw;
            }
        }

        /// <summary>
        /// Only forgets the key locally; no request is made.
        /// </summary>
        public Boolean Logout()
        {
            ApiKey = null;

            return true;
        }

        /// <summary>
        /// Polls the first returned invoice id up to 30 times, one second apart, so it waits about
        /// 30 seconds plus request time. Returns one entry on SUCCESS, throws OcrException on ERROR
        /// and returns null if the invoice is still unfinished. HTTP errors are not caught here.
        /// </summary>
        public LedgerEntry[] Recognize(String fileName, String nip, String uid)
        {
            {
                var uploadResponse = PostFile<UploadDocumentsResponse>("/invoices", fileName);

                // First throws InvalidOperationException if the upload returned no ids.
                String invoiceId = uploadResponse.Ids.First();

                int attempt = 30;

                while (attempt-- > 0)
                {
                    var invoice = Get<Invoice>("/invoices/" + invoiceId);

                    if (invoice != null)
                    {
                        // Any other status falls through to the pause, the same as RUNNING.
                        switch (invoice.Status)
                        {
                            case "SUCCESS":
                                // Has to be set before CreateDocument, which compares the payee's
                                // tax number with it.
                                invoice.SelfTaxNo = nip;
                                return new LedgerEntry[] { invoice.CreateDocument() }; 
                            case "RUNNING":
                                break;
                            case "ERROR":
                                throw new OcrException("Dokument nie mógł zostać odczytany przez silnik OCR");
                        }
                    }

                    System.Threading.Thread.Sleep(1000);
                }
            }

            return null;
        }

        /// <summary>
        /// Creates a session, opens it in the browser and shows a modal form while a worker polls.
        /// Returns null when the browser cannot open or no invoices arrive. SelfTaxNo is not set on
        /// these invoices, so CreateDocument compares payee tax numbers with null.
        /// </summary>
        [Obsolete]
        public LedgerEntry[] Integration()
        {
            Invoice[] invoices = null;

            var integration = Post<IntegrationResponse>("/integrations");

            using (BrowserProcess process = new BrowserProcess())
            {
                var browserOpened = process.OpenBrowser(Web + "/?integration=" + integration.Id + ":mkrp");

                if (!browserOpened)
                {
                    MessageBox.Show("Nie można otworzyć przeglądarki", "Niepowodzenie", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return null;
                }
                
                // The mutex decides whether the dialog path or the completion handler closes the
                // form. A Mutex can be taken again by the thread that owns it, so a handler that
                // runs on the dialog's thread acquires it at once.
                using (var mutex = new System.Threading.Mutex())
                {
                    IntegrationForm formular = null;

                    BackgroundWorker backgroundWorker = new BackgroundWorker();

                    // Polls every 2.5 seconds. The loop ends on cancellation, on COMPLETED or on
                    // any WebException, which is swallowed and leaves invoices null.
                    backgroundWorker.DoWork += new DoWorkEventHandler((sender, e) =>
                    {
                        while (!backgroundWorker.CancellationPending)
                        {
                            try
                            {
                                // The integration is replaced on every poll; the next request reuses
                                // the Id from the latest response.
                                integration = Get<IntegrationResponse>("/integrations/" + integration.Id);

                                if (integration.Status == "COMPLETED")
                                {
                                    if (String.IsNullOrEmpty(integration.Data))
                                    {
                                        break;
                                    }

                                    // Data is a JSON string holding an array, and each element is
                                    // wrapped in a new Invoice.
                                    invoices = integration.Data.ReadObject<InvoiceData[]>().Select(o => new Invoice() { Data = o }).ToArray();

                                    break;
                                }

                                System.Threading.Thread.Sleep(2500);
                            }
                            catch (WebException) { break; }
                        }
                    });

                    // Closes the form once polling ends. If the mutex is taken within 250 ms and
                    // the form is still set, the form is closed and cleared and the mutex
                    // released. On timeout the form is closed anyway. ObjectDisposedException is
                    // ignored.
                    backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler((sender, e) =>
                    {
                        try
                        {
                            if (mutex.WaitOne(250))
                            {
                                if (formular != null)
                                {
                                    formular.Close();
                                    formular = null;

                                    mutex.ReleaseMutex();
                                }
                            }
                            else
                            {
                                formular.Close();
                            }
                        }
                        catch (System.ObjectDisposedException) { }
                    });

                    backgroundWorker.WorkerSupportsCancellation = true;
                    
                    using (formular = new IntegrationForm(backgroundWorker))
                    {
                        // The form is assigned before the worker starts, so the completion handler
                        // never sees it unassigned.
                        backgroundWorker.RunWorkerAsync();

                        // The dialog is shown only if the mutex is free within 250 ms. The mutex
                        // is held for the whole dialog and released after it closes.
                        if (mutex.WaitOne(250))
                        {
                            if (formular != null)
                            {
                                // A maximized, topmost owner keeps the dialog in front and is
                                // disposed as soon as the dialog returns.
                                using (var owner = new Form() { WindowState = FormWindowState.Maximized, TopMost = true, TopLevel = true })
                                {
                                    formular.ShowDialog(owner);
                                }
                            }

                            mutex.ReleaseMutex();
                        }
                    }

                    // Null when polling produced no invoices.
                    return invoices?.Select(o => o.CreateDocument()).ToArray();
                }
            }
        }

        /// <summary>
        /// The Authorization header is added even when there is no key. GetResponse throws
        /// WebException for error statuses.
        /// </summary>
        private T Get<T>(String method, Object parameters = null)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url + method);
            request.Method = "GET";
            request.Headers.Add("Authorization", "Scanye " + ApiKey);

            var response = request.GetResponse();

            return response.ReadObject<T>();
        }

        /// <summary>
        /// Blocks on the upload and rethrows the first inner exception, such as
        /// PaymentRequiredException, instead of the AggregateException.
        /// </summary>
        private T PostFile<T>(String method, String fileName)
        {
            try
            {
                return PostFileAsync<T>(method, fileName).Result;
            }
            catch (AggregateException ex)
            {
                var innerException = ex.Flatten().InnerExceptions.FirstOrDefault();
                if (innerException != null)
                    throw innerException;
                throw;
            }
        }

        /// <summary>
        /// Builds the multipart body in memory and then writes it to the request stream
        /// synchronously.
        /// </summary>
        private async Task<T> PostFileAsync<T>(String method, String fileName)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            var boundary = "----" + Guid.NewGuid();

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url + method);
            request.Method = "POST";
            request.Headers.Add("Authorization", "Scanye " + ApiKey);
            // MultipartFormDataContent below gets the same boundary. The two must match for the
            // parts to be split.
            request.ContentType = "multipart/form-data; boundary=" + boundary;

            using (Stream fileStream = System.IO.File.OpenRead(fileName))
            {
                try
                {
                    using (var content = new MultipartFormDataContent(boundary))
                    {
                        content.Headers.ContentType.MediaType = "multipart/form-data";

                        using (var streamContent = new StreamContent(fileStream))
                        {
                            // The part's content type is chosen from the file extension.
                            streamContent.Headers.ContentType = new MediaTypeHeaderValue(MimeMapping.GetMimeMapping(fileName));

                            content.Add(streamContent, "file", Path.GetFileName(fileName));

                            // Removes the filename* parameter so the part carries only the plain
                            // filename.
                            streamContent.Headers.ContentDisposition.FileNameStar = null;

                            var bytes = await content.ReadAsByteArrayAsync();

                            using (var requestStream = request.GetRequestStream())
                            {
                                requestStream.Write(bytes, 0, bytes.Length);
                            }
                        }
                    }

                    var response = request.GetResponse();

                    return response.ReadObject<T>();
                }
                catch (WebException ex)
                {
                    var errorResponse = ex.Response as HttpWebResponse;

                    // A 402 reply becomes PaymentRequiredException; other failures are rethrown.
                    if (errorResponse?.StatusCode == HttpStatusCode.PaymentRequired)
                    {
                        throw new PaymentRequiredException("Brak aktywnej subskrypcji.");
                    }

                    throw;
                }
            }
        }

        /// <summary>
        /// Writes the request as JSON and parses the reply into TResponse.
        /// </summary>
        private TResponse Post<TRequest, TResponse>(String method, TRequest request)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(Url + method);
            req.Method = "POST";
            req.ContentType = "application/json";
            req.Accept = "application/json";

            // With no key the header is skipped, which Login relies on.
            if (!String.IsNullOrEmpty(ApiKey))
            {
                req.Headers.Add("Authorization", "Scanye " + ApiKey);
            }

            req.WithContent(request.WriteObject());

            var response = req.GetResponse();

            return response.ReadObject<TResponse>();
        }

        /// <summary>
        /// Same as the overload above but without a body.
        /// </summary>
        private TResponse Post<TResponse>(String method)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(Url + method);
            req.Method = "POST";
            req.ContentType = "application/json";
            req.Accept = "application/json";

            if (!String.IsNullOrEmpty(ApiKey))
            {
                req.Headers.Add("Authorization", "Scanye " + ApiKey);
            }

            var response = req.GetResponse();

            return response.ReadObject<TResponse>();
        }
    }
}
