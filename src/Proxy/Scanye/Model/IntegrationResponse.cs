/*
 * Status record of an integration session, returned when the session is created and on each poll.
 * Integration keeps polling until Status is COMPLETED, then deserializes Data, a JSON string, into
 * invoice data.
 */
using System;
using System.Runtime.Serialization;
using IronOcr;
using WeldeRia.MK.Ocr.Proxy.Generic;

namespace WeldeRia.MK.Ocr.Proxy.Scanye.Model
{
    [DataContract(Name = "loginResponse")]
    public class IntegrationResponse
    {
        /// <summary>
        /// Identyfikator wiadomości
        /// </summary>
        [DataMember(Name = "id")]
        public String Id { get; set; }

        /// <summary>
        /// ACTIVE, COMPLETED, ERROR
        /// </summary>
        [DataMember(Name = "status")]
        public String Status { get; set; }

        [DataMember(Name = "data")]
        public String Data { get; set; }
    }
}
