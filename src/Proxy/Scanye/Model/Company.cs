/*
 * Invoice party with a tax number and country code. Invoice compares TaxNo with its own number to
 * choose the customer.
 */
using System.Runtime.Serialization;
using IronOcr;
using WeldeRia.MK.Ocr.Proxy.Generic;

namespace WeldeRia.MK.Ocr.Proxy.Scanye.Model
{
    [DataContract(Name = "company")]
    public class Company
    {
        [DataMember(Name = "taxNo")]
        public HasValue TaxNo { get; set; }

        [DataMember(Name = "countryCode")]
        public HasValue CountryCode { get; set; }
    }
}
