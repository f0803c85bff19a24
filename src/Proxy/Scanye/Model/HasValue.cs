/*
 * Wraps one JSON "value" string. Callers treat a missing wrapper and a null Value the same way.
 */
using System;
using System.Runtime.Serialization;
using IronOcr;
using WeldeRia.MK.Ocr.Proxy.Generic;

namespace WeldeRia.MK.Ocr.Proxy.Scanye.Model
{
    [DataContract(Name = "hasValue")]
    public class HasValue
    {
        [DataMember(Name = "value")]
        public String Value { get; set; }
    }
}
