/*
 * Exception type for OCR failures, holding a message and, optionally, the exception that caused
 * it.
 */
using System;

namespace WeldeRia.MK.Ocr.Proxy.Generic
{
    [Serializable]
    public class OcrException : Exception
    {
        public OcrException(string message) : base(message) { }
        public OcrException(string message, Exception innerException) : base(message, innerException) { }
    }
}
