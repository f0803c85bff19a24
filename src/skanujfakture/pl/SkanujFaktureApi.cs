/*
 * Implements IApi over the skanujfakture.pl REST service using HttpWebRequest with Basic
 * authentication built from the credentials Login stores, so Login must come first. Recognize
 * finds the company by tax ID, uploads the file through PostFile and then polls through Get until
 * the document reaches a finished status. PostFile runs PostFileAsync synchronously, and
 * PostFileAsync turns service error bodies into exceptions. Log records each request and response
 * while Diagnostics is on.
 */
using WeldeRia.MK.Ocr.Generic;
using WeldeRia.MK.Ocr.Generic.Formatters;
using WeldeRia.MK.Ocr.Generic.Model;
using WeldeRia.MK.Ocr.skanujfakture.pl.Model;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace WeldeRia.MK.Ocr.skanujfakture.pl
{
    public class SkanujFaktureApi : IApi
    {
        public SkanujFaktureApi()
        {
            // This setting is process-wide: it enables TLS 1.0, 1.1 and 1.2 for every later
            // HttpWebRequest, not just this instance's.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }

        protected string UserLogin { get; private set; }

        private string Password { get; set; }

        public string Url { get { return @"https://skanujfakture.pl:8443/SFApi/"; } }

        public FormattersCollection Formatters { get { return new FormattersCollection(); } }

        public bool Diagnostics { get; set; }

        /// <summary>
        /// Rebuilt on every request from the current UserLogin and Password.
        /// </summary>
        private string Authorization { get { return "Basic " + (UserLogin + ":" + Password).Base64Encode(); } }

        public IDocument[] Integration()
        {
            throw new OcrException("Wybrany dostawca usług OCR nie obsługuje integracji");
        }

        public IDocument Recognize(string fileName, string nip)
        {
            // Takes the first company whose contractor NIP equals nip as an exact string match, so
            // any difference in formatting prevents a match.
            var company = Get<CompanyEntity[]>("/users/currentUser/companies").FirstOrDefault(o => o.Company.Contractor.Nip == nip)?.Company;

            if (company == null)
            {
                throw new OcrException("Nie można odnaleźć firmy w systemie skanujfakture.pl o identyfikatorze NIP: " + nip);
            }

            // Uploads the file as a single purchase document (sale=false) for that company.
            var response = PostFile<UploadDocumentsResponse>(string.Format("/companies/{0}/documents?singleDocument=true&sale=false", company.Id), fileName);

            // The loop body runs 30 times (retryCount from 30 down to 1) with a one-second sleep
            // each time, so an unfinished document yields null after about 30 seconds.
            var retryCount = 30;

            while (retryCount-- > 0)
            {
                var data = Get<Model.Document[]>(string.Format("/companies/{0}/documents?checkDocumentIds={1}", company.Id, response.DocumentIdList.First()));

                if (data != null)
                {
                    var document = data.LastOrDefault();

                    // Polling ends only when the last returned document has one of these two
                    // status names; an empty array, a null response or any other status waits and
                    // retries.
                    if (document != null)
                        if (document.DocumentStatus?.Name == "do weryfikacji" || document.DocumentStatus?.Name == "zeskanowany")
                        {
                            return document;
                        }
                }

                Thread.Sleep(1000);
            }

            return null;
        }

        /// <summary>
        /// Returns true whenever the company-list request completes; rejected credentials surface
        /// as the exception from Get.
        /// </summary>
        public bool Login(string userLogin, string password)
        {
            UserLogin = userLogin;
            Password = password;

            Get<CompanyEntity[]>("/users/currentUser/companies");

            return true;
        }

        public bool Logout()
        {
            UserLogin = null;
            Password = null;

            return true;
        }

        #region Private

        private T PostFile<T>(string method, string fileName)
        {
            try
            {
                Log(" -> POST " + method + " {" + fileName + "}");

                var result = PostFileAsync<T>(method, fileName).Result;

                Log(" <- " + result.WriteObject());

                return result;
            }
            catch (AggregateException ex)
            {
                // Rethrows the first inner exception so callers see OcrException or
                // PaymentRequired rather than the wrapper; with no inner exception, the aggregate
                // itself is rethrown.
                var exInner = ex.Flatten().InnerExceptions.FirstOrDefault();

                if (exInner != null)
                {
                    throw exInner;
                }

                throw;
            }
        }

        private async Task<T> PostFileAsync<T>(string method, string fileName)
        {
            if (method == null)
                throw new ArgumentNullException("method");

            // The same boundary goes on the request's Content-Type and on the multipart content,
            // so the server can split the body.
            var boundary = "----" + Guid.NewGuid().ToString();

            var request = (HttpWebRequest)WebRequest.Create(Url + method);
            request.Method = "POST";
            request.Headers.Add("Authorization", Authorization);
            request.ContentType = "multipart/form-data; boundary=" + boundary;

            using (var fileStream = File.OpenRead(fileName))
            {
                try
                {
                    using (var content = new MultipartFormDataContent(boundary))
                    {
                        content.Headers.ContentType.MediaType = "multipart/form-data";
                        content.Add(new StreamContent(fileStream), "file", Path.GetFileName(fileName));

                        // The whole multipart body, file included, is buffered in memory before it
                        // is written to the request stream.
                        var data = await content.ReadAsByteArrayAsync();

                        using (var requestStream = request.GetRequestStream())
                        {
                            requestStream.Write(data, 0, data.Length);
                        }

                        return request.GetResponse().ReadObject<T>();
                    }
                }
                catch (WebException ex)
                {
                    try
                    {
                        if (ex.Response == null)
                        {
                            throw new OcrException(ex.Message, ex);
                        }

                        // Reads the service's Error body. A DetailMessage equal to the one fixed
                        // text checked below becomes PaymentRequired; anything else becomes
                        // OcrException.
                        var exError = ex.Response.ReadObject<Error>();

                        if (exError.DetailMessage == "Nie masz w tej chwili aktywnego planu płatności!")
                        {
                            throw new PaymentRequired(exError.DetailMessage);
                        }

                        throw new OcrException(exError.DetailMessage, ex);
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
                throw new ArgumentNullException("method");

            Log(" -> GET " + method);

            var request = (HttpWebRequest)WebRequest.Create(Url + method);
            request.Method = "GET";
            request.Headers.Add("Authorization", Authorization);

            // GetResponse throws WebException for error statuses, and Get passes it to callers
            // unconverted.
            var result = request.GetResponse().ReadObject<T>();

            Log(" <- " + result.WriteObject());

            return result;
        }

        private void Log(string message)
        {
            // Appends one timestamped line per message to a fixed log file, opening and closing
            // the file each time.
            if (Diagnostics)
            {
                using (var sw = File.AppendText(@"C:\MK\Raporty\OCR-API.log"))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " " + message);
                }
            }
        }

        #endregion Private
    }
}
