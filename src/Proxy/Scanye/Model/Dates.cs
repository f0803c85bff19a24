/*
 * Invoice dates kept as text in HasValue wrappers. CreateDocument copies the issue and purchase
 * dates into the ledger entry without parsing them.
 */
using System.Runtime.Serialization;
using IronOcr;
using WeldeRia.MK.Ocr.Proxy.Generic;

namespace WeldeRia.MK.Ocr.Proxy.Scanye.Model
{
    [DataContract(Name = "dates")]
    public class Dates
    {
        [DataMember(Name = "due")]
        public HasValue Due { get; set; }

        [DataMember(Name = "issue")]
        public HasValue Issue { get; set; }

        [DataMember(Name = "purchase")]
        public HasValue Purchase { get; set; }
    }
}
