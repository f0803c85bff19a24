/*
 * Per-call OCR settings; Compress can be set only inside this assembly.
 */
namespace WeldeRia.MK.Ocr.Proxy.Generic
{
    public class Options
    {
        public PageHandling PageHandling { get; set; }

        public bool Diagnostics { get; set; }

        public bool Compress { get; internal set; }
    }
}
