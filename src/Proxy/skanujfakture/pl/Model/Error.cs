/*
 * Error body the service returns with a failed request; the upload path reads DetailMessage to
 * pick the exception it throws.
 */
using System.Runtime.Serialization;

namespace WeldeRia.MK.Ocr.Proxy.skanujfakture.pl.Model
{
	[DataContract(Name = "error")]
	public class Error
	{
		[DataMember(Name = "message")]
		public string Message { get; set; }

		[DataMember(Name = "detailMessage")]
		public string DetailMessage { get; set; }

		[DataMember(Name = "status")]
		public int Status { get; set; }
	}
}
