/*
 * Contract for a remote recognition service: it exposes its URL, options and query formatters,
 * logs in and out, and recognizes a file into ledger entries.
 */
using WeldeRia.MK.Ocr.Proxy.Generic.Formatters;
using WeldeRia.MK.Ocr.Proxy.Generic.Model;

namespace WeldeRia.MK.Ocr.Proxy.Generic
{
    public interface IApi
    {
        string Url { get; }
        Options Options { get; }
        FormattersCollection Formatters { get; }
        bool Login(string userLogin, string password);
        bool Logout();
        LedgerEntry[] Recognize(string fileName, string nip, string uid);
    }
}
