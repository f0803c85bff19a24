/*
 * The recognition output for one input unit: engine text, text from the PDF layer, and pages.
 * BinaryData and SaveAfterRecognition carry IgnoreDataMember, so data-contract serialization skips
 * them.
 */
namespace WeldeRia.MK.Ocr.Proxy.MK.Model
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    
    [DebuggerDisplay("{Text}")]
    public class OcrResult
    {
        public OcrResult()
        {
            this.Pages = new Collection<OcrPage>();
        }

        public string Text { get; set; }

        public string PdfText { get; set; }

        public ICollection<OcrPage> Pages { get; set; }

        [IgnoreDataMember]
        public byte[] BinaryData { get; set; }

        [IgnoreDataMember]
        public bool SaveAfterRecognition { get; set; }
    }
}
