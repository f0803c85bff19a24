/*
 * Holds a company's identifiers, name and settings; a new instance starts with OnlyVatInvoice true
 * and FullPayment false.
 */
namespace WeldeRia.MK.Ocr.Proxy.MK.Model
{
    public class Company
    {
        public Company()
        {
            OnlyVatInvoice = true;
            FullPayment = false;
        }

        public string Nip { get; set; }

        public string NipCode { get; set; }

        public string Bdo { get; set; }

        public string Name { get; set; }

        public bool OnlyVatInvoice { get; set; }

        public bool FullPayment { get; set; }

        public bool Petrol { get; set; }

        public string NumberQualifier { get; set; }

        /// <summary>
        /// Recognizer and TransactionType can be set only inside this assembly.
        /// </summary>
        public string Recognizer { get; internal set; }

        /// <summary>
        /// Null means no length is set.
        /// </summary>
        public int? DocumentNumberLength { get; set; }

        public int? TransactionType { get; internal set; }
    }
}
