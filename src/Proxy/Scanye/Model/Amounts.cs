/*
 * Data contract for an invoice's totals (due, net, gross, VAT), each wrapped in HasValue so an
 * absent field stays null rather than zero.
 */
using System.Runtime.Serialization;
using IronOcr;
using WeldeRia.MK.Ocr.Proxy.Generic;

namespace WeldeRia.MK.Ocr.Proxy.Scanye.Model
{
    [DataContract(Name = "amounts")]
    public class Amounts
    {
        [DataMember(Name = "due")]
        public HasValue Due { get; set; }

        [DataMember(Name = "net")]
        public HasValue Net { get; set; }

        [DataMember(Name = "gross")]
        public HasValue Gross { get; set; }

        [DataMember(Name = "vat")]
        public HasValue Vat { get; set; }
    }
}
