/*
 * Exposes an IApi over a static OCR service and parser. Login loads IronOcr and IronPdf license
 * keys from the password. Recognize turns each OCR result of a file into a ledger entry, using the
 * document's file name as a fallback document number. When a result asks to be saved and
 * DataFolder is set, the entry gets a UID and a sanitised file name, and the result's bytes are
 * written there as a PDF.
 */
using WeldeRia.MK.Ocr.Proxy.Generic;
using WeldeRia.MK.Ocr.Proxy.Generic.Formatters;
using WeldeRia.MK.Ocr.Proxy.Generic.Model;
using WeldeRia.MK.Ocr.Proxy.MK.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WeldeRia.MK.Ocr.Proxy.MK
{
    public class OcrApi : IApi
    {
        public string Url
        {
            get
            {
                return "https://ocr.example";
            }
        }

        public Options Options { get; private set; }

        public FormattersCollection Formatters
        {
            get
            {
                // Each read creates a new collection, so anything added through this property is
                // not kept.
                return new FormattersCollection();
            }
        }

        public string DataFolder { get; set; }

        public OcrApi()
        {
            this.Options = new Options();
        }

        public bool Login(string userLogin, string password)
        {
            // The password must be exactly two keys joined by ';'. Both "a" and "a;b;c" return
            // false without setting any key.
            var keys = password.Split(';');

            if (keys.Length != 2)
            {
                return false;
            }

            IronOcr.Installation.LicenseKey = keys[0];
            IronPdf.License.LicenseKey = keys[1];

            // Returns true only when both libraries report themselves licensed after the keys are
            // set.
            return IronOcr.Installation.IsLicensed && IronPdf.License.IsLicensed;
        }

        public bool Logout()
        {
            return true;
        }

        public LedgerEntry[] Recognize(string fileName, string nip, string uid)
        {
            List<LedgerEntry> ledgerEntries = new List<LedgerEntry>();

            // Each OcrResult becomes one ledger entry, parsed with the caller's NIP.
            OcrResult[] ocrResults = ocrService.Recognize(fileName, Options);

            foreach (var ocrResult in ocrResults)
            {
                var ledgerEntry = ocrParser.Parse(ocrResult, nip);

                if (string.IsNullOrEmpty(ledgerEntry["NUMER_DOK"] as string))
                {
                    // For "C:\scan\faktura_12.pdf", the fallback number is "faktura_12".
                    ledgerEntry["NUMER_DOK"] = System.IO.Path.GetFileNameWithoutExtension(fileName);
                }

                if (ocrResult.SaveAfterRecognition && !string.IsNullOrEmpty(this.DataFolder))
                {
                    // A generated UID is kept in uid, so every later saved result of this call
                    // reuses it.
                    if (string.IsNullOrEmpty(uid)) { uid = Uid.NewUid(); }
                    ledgerEntry["UID"] = uid;
                }

                // The entry is added before FILENAME is set, so the duplicate check below does not
                // match the entry itself, and Count already includes it.
                ledgerEntries.Add(ledgerEntry);

                if (ocrResult.SaveAfterRecognition && !string.IsNullOrEmpty(this.DataFolder))
                {
                    // The name combines document number, UID and source file name, for example
                    // "FV/1-u1-scan.pdf" before sanitising.
                    string dataFileName = string.Format("{0}-{1}-{2}.pdf",
                        ledgerEntry["NUMER_DOK"],
                        ledgerEntry["UID"],
                        System.IO.Path.GetFileNameWithoutExtension(fileName));

                    // Path separators, wildcard and other reserved characters become "_" and
                    // Polish letters become ASCII, so "FV/1-u1-scan.pdf" becomes
                    // "FV_1-u1-scan.pdf".
                    dataFileName = dataFileName
                        .Replace(@"\", "_")
                        .Replace(@"/", "_")
                        .Replace(@"*", "_")
                        .Replace(@"?", "_")
                        .Replace(@"<", "_")
                        .Replace(@">", "_")
                        .Replace(@":", "_")
                        .Replace(@"~", "_")
                        .Replace(@"""", "_")
                        .Replace(@"|", "_")
                        .Replace("ą", "a")
                        .Replace("ę", "e")
                        .Replace("ó", "o")
                        .Replace("ł", "l")
                        .Replace("ć", "c")
                        .Replace("ń", "n")
                        .Replace("ź", "z")
                        .Replace("ś", "s")
                        .Replace("ż", "z")
                        .Replace("Ą", "A")
                        .Replace("Ę", "E")
                        .Replace("Ó", "O")
                        .Replace("Ł", "L")
                        .Replace("Ć", "C")
                        .Replace("Ń", "N")
                        .Replace("Ź", "Z")
                        .Replace("Ś", "S")
                        .Replace("Ż", "Z")
                        ;

                    // A name an earlier result of this file already took gets this result's
                    // number, so results with the same document number keep their own files.
                    if (ledgerEntries.Any(o => o["FILENAME"] as string == dataFileName))
                    {
                        // A second result with the same name gets Count 2 inserted before the
                        // extension: "FV_1-u1-scan-2.pdf".
                        dataFileName = dataFileName.Insert(dataFileName.Length - ".pdf".Length, "-" + ledgerEntries.Count);
                    }

                    ledgerEntry["FILENAME"] = dataFileName;

                    string path = null;

                    try
                    {
                        path = System.IO.Path.Combine(this.DataFolder, dataFileName);
                    }
                    catch (ArgumentException)
                    {
                        // Rethrows an ArgumentException from Path.Combine as a plain Exception
                        // whose message names the folder and the file.
                        throw new Exception("Nie mogę zbudować ścieżki " + this.DataFolder + " " + dataFileName);
                    }

                    if (!string.IsNullOrEmpty(path))
                    {
                        var info = new System.IO.FileInfo(path);
                        // Creates the target folder when it is missing. WriteAllBytes then
                        // replaces any existing file of that name.
                        info.Directory.Create();
                        System.IO.File.WriteAllBytes(info.FullName, ocrResult.BinaryData);
                    }
                }
            }

            return ledgerEntries.ToArray();
        }

        /// <summary>
        /// One parser and one service are shared by every OcrApi instance.
        /// </summary>
        private static OcrParser ocrParser = new OcrParser();

        private static OcrService ocrService = new OcrService();
    }
}
