/*
 * Holds the apiKey value read from a login reply.
 */
using System;
using System.Runtime.Serialization;

namespace WeldeRia.MK.Ocr.Proxy.Scanye.Model
{
    [DataContract(Name = "loginResponse")]
    public class LoginResponse
    {
        [DataMember(Name = "apiKey")]
        public String ApiKey { get; set; }
    }
}
