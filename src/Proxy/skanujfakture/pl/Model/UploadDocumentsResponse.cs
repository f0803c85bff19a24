/*
 * Reply to a file upload: counts of submitted and accepted documents and their assigned IDs, of
 * which Recognize polls only the first.
 */
using System.Runtime.Serialization;

namespace WeldeRia.MK.Ocr.Proxy.skanujfakture.pl.Model {
	[DataContract(Name = "uploadDocumentsResponse")]
	public class UploadDocumentsResponse {

		[DataMember(Name = "documents")]
		public int Documents { get; set; }

		[DataMember(Name = "uploadedDocuments")]
		public int UploadedDocuments { get; set; }

		[DataMember(Name = "documentIdList")]
		public int[] DocumentIdList { get; set; }
	}
}
