// Host of the stand-in services for manual runs: serves one account until it is stopped.
using System;
using System.Threading;

namespace StandIn.Services
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            StandInService service;
            if (args.Length >= 4 && args[0] == "scanye")
            {
                service = new ScanyeService(args[1], args[2], args[3], args.Length > 4 ? args[4] : null);
            }
            else if (args.Length >= 5 && args[0] == "skanujfakture")
            {
                service = new SkanujFaktureService(args[1], args[2], args[3], args[4].Split(','));
            }
            else
            {
                Console.Error.WriteLine("Services.exe scanye <address> <login> <password> [<invoices folder>]");
                Console.Error.WriteLine("Services.exe skanujfakture <address> <login> <password> <nip>[,<nip>...]");
                return 2;
            }

            service.Start();
            Console.WriteLine(args[0] + " stand-in listening on " + args[1]);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
