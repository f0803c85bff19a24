// Stand-in for IronOcr's OcrInput (commercial, not served by any registry here): the images and
// PDFs to read, kept as bytes until IronTesseract.Read and dropped when it is disposed.
using System;
using System.Collections.Generic;

namespace IronOcr
{
    public class OcrInput : IDisposable
    {
        internal List<KeyValuePair<byte[], bool>> Documents { get; } = new List<KeyValuePair<byte[], bool>>();

        public void AddImage(byte[] image)
        {
            this.Documents.Add(new KeyValuePair<byte[], bool>(image, false));
        }

        public void AddPdf(byte[] pdf)
        {
            this.Documents.Add(new KeyValuePair<byte[], bool>(pdf, true));
        }

        public void Dispose()
        {
            this.Documents.Clear();
        }
    }
}
