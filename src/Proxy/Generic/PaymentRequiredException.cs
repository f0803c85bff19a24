using System;

namespace WeldeRia.MK.Ocr.Proxy.Generic
{
    /// <summary>
    ///     Wyjątek żądania płatności ("Payment Required: Wymagana subskrypcja"): kod odpowiedzi 402
    /// </summary>
    [Serializable]
    public class PaymentRequiredException : OcrException
    {
        /// <summary>
        /// Only the message is passed on; the 402 status is conveyed by the exception type itself.
        /// </summary>
        public PaymentRequiredException(string message) : base(message)
        {
        }
    }
}
