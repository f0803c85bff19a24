using WeldeRia.MK.Ocr.Generic.Formatters;
using WeldeRia.MK.Ocr.Generic.Model;

namespace WeldeRia.MK.Ocr.Generic
{
    public interface IApi
    {
        /// <summary>
        /// Gets API catalog location.
        /// </summary>
        string Url { get; }

        bool Diagnostics { get; set; }

        /// <summary>
        /// MakeQuery looks up a formatter here for each query object, so every query type passed
        /// needs an entry.
        /// </summary>
        FormattersCollection Formatters { get; }

        /// <summary>
        /// Remotly invoke login action on API.
        /// </summary>
        /// <param name="userLogin"></param>
        /// <param name="password"></param>
        bool Login(string userLogin, string password);

        /// <summary>
        /// Remotly invoke logout action on API.
        /// </summary>
        bool Logout();

        IDocument Recognize(string fileName, string nip);

        IDocument[] Integration();
    }
}
