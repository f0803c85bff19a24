using System;
using System.Runtime.Serialization;

namespace WeldeRia.MK.Ocr.Proxy.Scanye.Model
{
    /// <summary>
    /// Ids of the invoices created from an upload.
    /// </summary>
    [DataContract(Name = "uploadDocumentsResponse")]
    public class UploadDocumentsResponse
    {
        [DataMember(Name = "ids")]
        public String[] Ids { get; set; }
    }
}
