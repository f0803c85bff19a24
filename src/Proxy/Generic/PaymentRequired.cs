/*
 * Declares a serializable OcrException subtype whose only constructor passes its message to the
 * base.
 */
using System;

namespace WeldeRia.MK.Ocr.Proxy.Generic
{
    [Serializable]
    public class PaymentRequired : OcrException
    {
        public PaymentRequired(string message) : base(message)
        { }
    }
}
