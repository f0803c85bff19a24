/*
 * Reads the command line, builds the chosen OCR provider, logs in when a login and password are
 * given, then either recognizes a file or runs the Scanye browser integration, and prints each
 * ledger entry. The process exit code is 2 for bad usage or an unknown provider, 1 for a refused
 * login or any exception, and 0 otherwise. Logout runs in the finally block, so it also runs after
 * a refused login or a failure.
 */
using System;
using System.Collections.Generic;
using WeldeRia.MK.Ocr.Proxy.Generic;
using WeldeRia.MK.Ocr.Proxy.MK;
using WeldeRia.MK.Ocr.Proxy.Scanye;
using WeldeRia.MK.Ocr.Proxy.skanujfakture.pl;

namespace Recognize
{
    /// <summary>
    /// The accounting program's part: pick a provider, log in, recognize, print each entry.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            var arguments = new List<string>(args);
            var pageHandling = PageHandling.OneDocument;
            string dataFolder = null;
            // Walking from the end lets RemoveAt drop a flag without shifting the items still to
            // be checked; for "ocr a.pdf 123 --per-page" the list ends as three items.
            for (var i = arguments.Count - 1; i >= 0; i--)
            {
                switch (arguments[i])
                {
                    case "--one-document": pageHandling = PageHandling.OneDocument; arguments.RemoveAt(i); break;
                    case "--per-page": pageHandling = PageHandling.OneDocumentPerPage; arguments.RemoveAt(i); break;
                    case "--ask": pageHandling = PageHandling.Ask; arguments.RemoveAt(i); break;
                    // This takes the folder name too, so both items leave the list before the
                    // count check below.
                    case "--data": dataFolder = arguments[i + 1]; arguments.RemoveRange(i, 2); break;
                }
            }

            // Three items means provider, file and nip; five adds a login and a password.
            if (arguments.Count != 3 && arguments.Count != 5)
            {
                Console.Error.WriteLine("Recognize <ocr|scanye|skanujfakture> <file> <nip> [<login> <password>] [--one-document|--per-page|--ask] [--data <folder>]");
                Console.Error.WriteLine("Recognize scanye --integration <nip> <login> <password>");
                return 2;
            }

            IApi api;
            switch (arguments[0])
            {
                // Only the ocr provider receives the --data folder.
                case "ocr": api = new OcrApi { DataFolder = dataFolder }; break;
                case "scanye": api = new ScanyeApi(); break;
                case "skanujfakture": api = new SkanujFaktureApi(); break;
                default: Console.Error.WriteLine("Unknown provider: " + arguments[0]); return 2;
            }

            api.Options.PageHandling = pageHandling;
            try
            {
                // With three items no login is attempted.
                if (arguments.Count == 5 && !api.Login(arguments[3], arguments[4]))
                {
                    Console.Error.WriteLine("Login refused");
                    return 1;
                }

#pragma warning disable 612
                // With "--integration" in the file position and the Scanye provider, the nip slot
                // is ignored and Integration supplies the entries.
                var entries = arguments[1] == "--integration" && api is ScanyeApi scanye
                    ? scanye.Integration()
                    : api.Recognize(arguments[1], arguments[2], null);
#pragma warning restore 612
                // A null result prints nothing and still ends with exit code 0.
                foreach (var entry in entries ?? new WeldeRia.MK.Ocr.Proxy.Generic.Model.LedgerEntry[0])
                {
                    Console.WriteLine(entry);
                }

                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.GetType().Name + ": " + ex.Message);
                return 1;
            }
            finally
            {
                api.Logout();
            }
        }
    }
}
