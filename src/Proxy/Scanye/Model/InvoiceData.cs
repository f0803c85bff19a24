/*
 * Maps the invoice fields of a JSON reply onto properties through data-contract names. Keys that
 * are absent leave their property null.
 */
using System.Runtime.Serialization;

namespace WeldeRia.MK.Ocr.Proxy.Scanye.Model
{
    /// <summary>
    /// The recognized invoice's fields, each wrapped as the service sends them.
    /// </summary>
    [DataContract(Name = "invoiceData")]
    public class InvoiceData
    {
        /// <summary>
        /// The DataMember names give the camelCase keys of the JSON, whatever the property is
        /// called.
        /// </summary>
        [DataMember(Name = "invoiceNo")]
        public HasValue InvoiceNo { get; set; }

        [DataMember(Name = "dates")]
        public Dates Dates { get; set; }

        [DataMember(Name = "accounting")]
        public Accounting Accounting { get; set; }

        [DataMember(Name = "payee")]
        public Company Payee { get; set; }

        [DataMember(Name = "payer")]
        public Company Payer { get; set; }

        [DataMember(Name = "currency")]
        public HasValue Currency { get; set; }

        /// <summary>
        /// This is an array with one item for each tax rate, and it is null when the key is absent.
        /// </summary>
        [DataMember(Name = "amountsPerRate")]
        public AmountsPerRate[] AmountsPerRate { get; set; }

        [DataMember(Name = "amounts")]
        public Amounts Amounts { get; set; }
    }
}
