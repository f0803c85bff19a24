/*
 * One row of the per-rate breakdown: the rate as text plus its net, gross and VAT. Invoice picks
 * rows by that rate text, either a number or the literals "zw" and "np".
 */
using System;
using System.Runtime.Serialization;
using IronOcr;
using WeldeRia.MK.Ocr.Proxy.Generic;

namespace WeldeRia.MK.Ocr.Proxy.Scanye.Model
{
    [DataContract(Name = "amountsPerRate")]
    public class AmountsPerRate
    {
        [DataMember(Name = "rate")]
        public HasValue Rate { get; set; }

        [DataMember(Name = "gross")]
        public HasValue Gross { get; set; }

        [DataMember(Name = "net")]
        public HasValue Net { get; set; }

        [DataMember(Name = "vat")]
        public HasValue Vat { get; set; }

        [DataMember(Name = "deduction")]
        public Object Deduction { get; set; }
    }
}
