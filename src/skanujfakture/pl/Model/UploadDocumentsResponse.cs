/*
 * Result of a file upload: document counts plus the new IDs. Recognize polls using only the first
 * ID in DocumentIdList.
 */
namespace WeldeRia.MK.Ocr.skanujfakture.pl.Model
{
    using System.Runtime.Serialization;

    [DataContract(Name = "uploadDocumentsResponse")]
    public class UploadDocumentsResponse
    {
        [DataMember(Name = "documents")]
        public int Documents { get; set; }

        [DataMember(Name = "uploadedDocuments")]
        public int UploadedDocuments { get; set; }

        [DataMember(Name = "documentIdList")]
        public int[] DocumentIdList { get; set; }
    }
}
