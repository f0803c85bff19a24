/*
 * Error body the service returns on a failed request; PostFileAsync reads DetailMessage to choose
 * between PaymentRequired and OcrException.
 */
namespace WeldeRia.MK.Ocr.skanujfakture.pl.Model
{
    using System.Runtime.Serialization;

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
