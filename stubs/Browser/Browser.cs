// Stand-in for a web browser: it opens the URL it is given (a GET) and ends. "--register" makes it
// the HTTPS handler in the registry (HKCR\HTTPS\shell\open\command; Mono keeps it under
// /etc/mono/registry for root), from a lower-case path, as the caller lower-cases what it reads.
using System;
using System.IO;
using System.Net;
using Microsoft.Win32;

namespace StandIn.Browser
{
    public static class Browser
    {
        private static int Main(string[] args)
        {
            if (args.Length == 1 && args[0] == "--register")
            {
                Console.WriteLine("HTTPS handler: " + Register());
                return 0;
            }

            if (args.Length != 1)
            {
                Console.Error.WriteLine("browser.exe <url> | --register");
                return 2;
            }

            using (var client = new WebClient())
            {
                client.DownloadString(args[0]);
            }

            return 0;
        }

        /// <summary>
        /// Copies this program to a lower-case folder and registers it as the HTTPS handler.
        /// </summary>
        public static string Register()
        {
            var folder = Path.Combine(Path.GetTempPath(), "browser-standin").ToLowerInvariant();
            var path = Path.Combine(folder, "browser.exe");
            Directory.CreateDirectory(folder);
            File.Copy(typeof(Browser).Assembly.Location, path, true);
            using (var key = Registry.ClassesRoot.CreateSubKey(@"HTTPS\shell\open\command"))
            {
                key.SetValue(null, "\"" + path + "\" \"%1\"");
            }

            return path;
        }
    }
}
