/*
 * Maps the reply's tax-report fields, each under its camelCase key, into HasValue wrappers. The
 * code lists arrive as single strings.
 */
using System.Runtime.Serialization;

namespace WeldeRia.MK.Ocr.Proxy.Scanye.Model
{
    /// <summary>
    /// Tax-report codes; each value is a comma-separated list of codes.
    /// </summary>
    [DataContract(Name = "jpk")]
    public class Jpk
    {
        /// <summary>
        /// A reply without this key leaves the property null.
        /// </summary>
        [DataMember(Name = "purchaseProcedureCodes")]
        public HasValue PurchaseProcedureCodes { get; set; }

        [DataMember(Name = "salesProcedureCodes")]
        public HasValue SalesProcedureCodes { get; set; }

        [DataMember(Name = "gtuCodes")]
        public HasValue GtuCodes { get; set; }

        [DataMember(Name = "purchaseInvoiceType")]
        public HasValue PurchaseInvoiceType { get; set; }

        [DataMember(Name = "salesInvoiceType")]
        public HasValue SalesInvoiceType { get; set; }
    }
}
