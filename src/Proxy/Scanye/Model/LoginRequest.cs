/*
 * Holds the body of a login request, with the login and the password under the keys login and
 * password.
 */
using System;
using System.Runtime.Serialization;

namespace WeldeRia.MK.Ocr.Proxy.Scanye.Model
{
    [DataContract(Name = "loginRequest")]
    public class LoginRequest
    {
        [DataMember(Name = "login")]
        public String Login { get; set; }

        [DataMember(Name = "password")]
        public String Password { get; set; }
    }
}
