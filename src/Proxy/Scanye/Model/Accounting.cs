/*
 * Data contract for the accounting block of a recognized invoice, mapping JSON keys to properties.
 * Invoice reads its sales flag, reception date, description and Jpk codes, while the members typed
 * as Object take whatever structure the service sends.
 */
using System;
using System.Runtime.Serialization;
using IronOcr;
using WeldeRia.MK.Ocr.Proxy.Generic;

namespace WeldeRia.MK.Ocr.Proxy.Scanye.Model
{
    [DataContract(Name = "accounting")]
    public class Accounting
    {
        [DataMember(Name = "sales")]
        public HasValue Sales { get; set; }

        [DataMember(Name = "accountRows")]
        public Object[] AccountRows { get; set; }

        [DataMember(Name = "cashMethod")]
        public HasValue CashMethod { get; set; }

        [DataMember(Name = "description")]
        public HasValue Description { get; set; }

        [DataMember(Name = "programSpecific")]
        public Object ProgramSpecific { get; set; }

        [DataMember(Name = "receptionDate")]
        public HasValue ReceptionDate { get; set; }

        [DataMember(Name = "deduction")]
        public Object Deduction { get; set; }

        [DataMember(Name = "jpk")]
        public Jpk Jpk { get; set; }
    }
}
