/*
 * Turns an image or PDF file into OcrResult objects by running the shared Tesseract engine and
 * converting its page tree into the model types. Recognize first builds a list of InputDocument
 * units: one for an image, one for a whole PDF, one per page when IsPageSplitRequired says so, or
 * one downscaled image when Options.Compress is set. It then reads each unit and hands the engine
 * result to ProcessResults. A failed read of a ".pdf" file sets Compress on the caller's Options
 * and restarts the call, so that flag is state shared with the caller.
 */
namespace WeldeRia.MK.Ocr.Proxy.MK
{
    using IronOcr;

    using IronPdf;

    using WeldeRia.MK.Ocr.Proxy.MK.Model;

    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.IO;
    using System.Linq;

    using OcrResult = WeldeRia.MK.Ocr.Proxy.MK.Model.OcrResult;

    public class OcrService
    {
        /// <summary>
        /// One engine instance, configured once, serves every Recognize call on this service. It
        /// uses Polish, Tesseract 5 with the combined LSTM engine and automatic page segmentation,
        /// reads no barcodes, renders no searchable PDF, and has a set of characters it must never
        /// emit.
        /// </summary>
        private readonly IronTesseract ironTesseract;

        public OcrService()
        {
            this.ironTesseract = new IronTesseract
            {
                Language = OcrLanguage.PolishBest,
                Configuration = new TesseractConfiguration
                {
                    TesseractVersion = TesseractVersion.Tesseract5,
                    EngineMode = TesseractEngineMode.TesseractLstmCombined,
                    PageSegmentationMode = TesseractPageSegmentationMode.Auto,
                    ReadBarCodes = false,
                    RenderSearchablePdfsAndHocr = false,
                    BlackListCharacters = "—_|][!"
                }
            };
        }

        /// <summary>
        /// Returns one OcrResult per input unit, in the order the units were built.
        /// ExternalPdfSplitRequiredException passes out unchanged; any other failure is wrapped in
        /// OcrException, whose message is a Polish prefix followed by the inner message.
        /// </summary>
        public OcrResult[] Recognize(string fileName, WeldeRia.MK.Ocr.Proxy.Generic.Options options)
        {
            try
            {
            
                var inputDocuments = new List<InputDocument>();
                // The extension is lower-cased, so "SCAN.JPG" takes the image branch. A file with
                // no extension gets an empty one and falls to the PDF branch.
                string extension = Path.GetExtension(fileName);
                if (!String.IsNullOrEmpty(extension))
                    extension = extension.ToLower();

                switch (extension)
                {
                    case ".png":
                    case ".gif":
                    case ".bmp":
                    case ".tif":
                    case ".tiff":
                    case ".jpg":
                    case ".jpeg":
                    case ".jpe":
                    case ".jfif":
                    case ".jif":
                    case ".dib":
                        // The image is converted to a PDF only for BinaryData and PdfText; OCR
                        // itself reads the image file's bytes from ImageData.
                        var imagePdf = ImageToPdfConverter.ImageToPdf(fileName, ImageBehavior.MultiFrame, true);
                        inputDocuments.Add(new InputDocument
                        {
                            IsImage = true,
                            BinaryData = imagePdf.BinaryData,
                            ImageData = File.ReadAllBytes(fileName),
                            SaveAfterRecognition = false,
                            PdfDocument = imagePdf
                        });
                        break;

                    case ".pdf":
                    default:
                        PdfDocument pdf;
                        try
                        {
                            pdf = new PdfDocument(fileName, null, null, true);

                            // Compress is set by the retry below after a failed read. This path
                            // needs exactly one embedded image, which is flipped, halved in size
                            // and sent to OCR as image bytes, while the PDF is kept for BinaryData
                            // and PdfText.
                            if (options.Compress)
                            {
                                var images = pdf.ExtractAllImages();

                                if (images.Count() == 1)
                                {
                                    var image = images.Single();
                                    image.RotateFlip(System.Drawing.RotateFlipType.Rotate180FlipX);
                                    // Width and height are halved with integer division, so
                                    // 2481×3507 becomes 1240×1753. The original is then disposed
                                    // and replaced by the resized bitmap.
                                    var resized = ResizeImage(image, image.Width / 2, image.Height / 2);
                                    image.Dispose();
                                    image = resized;
                                    inputDocuments.Add(new InputDocument
                                    {
                                        IsImage = true,
                                        BinaryData = pdf.BinaryData,
                                        ImageData = image.AsBytes(),
                                        SaveAfterRecognition = false,
                                        PdfDocument = pdf
                                    });
                                    image.Dispose();
                                }
                                else
                                {
                                    // Any image count other than one, zero included, ends the call
                                    // with this exception, which is then wrapped in OcrException.
                                    throw new Exception("Zbyt wiele obrazów");
                                }
                            }
                            else
                            {
                                // This may show a dialog. It can also throw
                                // ExternalPdfSplitRequiredException, which the IOException handler
                                // does not catch and which leaves Recognize unchanged.
                                if (IsPageSplitRequired(pdf, options))
                                {
                                    for (int i = 0; i < pdf.PageCount; i++)
                                    {
                                        // Each page becomes its own PDF document and unit, marked
                                        // SaveAfterRecognition, and the page's bytes rather than
                                        // the file's become BinaryData.
                                        PdfDocument pdfCopy = pdf.CopyPage(i);

                                        inputDocuments.Add(new InputDocument
                                        {
                                            IsImage = false,
                                            BinaryData = pdfCopy.BinaryData,
                                            SaveAfterRecognition = true,
                                            PdfDocument = pdfCopy
                                        });
                                    }

                                    // The pages are documents of their own, so the whole one is
                                    // released once they are copied.
                                    pdf.Dispose();
                                }
                                else
                                {
                                    // For an unsplit PDF, the file's bytes are read again for
                                    // BinaryData while the opened document stays for PdfText.
                                    inputDocuments.Add(new InputDocument
                                    {
                                        IsImage = false,
                                        BinaryData = File.ReadAllBytes(fileName),
                                        SaveAfterRecognition = false,
                                        PdfDocument = pdf
                                    });
                                }
                            }
                        }
                        catch (IOException)
                        {
                            // When opening the file as a PDF throws an IOException, its raw bytes
                            // go to OCR. With no document, PdfText later becomes empty.
                            inputDocuments.Add(new InputDocument
                            {
                                IsImage = false,
                                BinaryData = File.ReadAllBytes(fileName),
                                SaveAfterRecognition = false,
                                PdfDocument = null
                            });
                        }
                        break;
                }

                var ocrResults = new List<OcrResult>();

                foreach (var inputDocument in inputDocuments)
                {
                    // The input and its PDF document are released when this document is done,
                    // also when its read fails or is retried.
                    using var pdfDocument = inputDocument.PdfDocument;
                    using var ocrInput = new OcrInput();
                    if (inputDocument.IsImage)
                    {
                        ocrInput.AddImage(inputDocument.ImageData);
                    }
                    else
                    {
                        ocrInput.AddPdf(inputDocument.BinaryData);
                    }

                    IronOcr.OcrResult results = null;
                    try
                    {
                        results = this.ironTesseract.Read(ocrInput);
                    }
                    catch (Exception)
                    {
                        switch (extension)
                        {
                            // Only a file with the exact ".pdf" extension and compression not yet
                            // on is retried. Compress is switched on in the caller's Options and
                            // stays set afterward, and the whole file starts again, dropping
                            // results already gathered. A second failure, or any other file,
                            // rethrows.
                            case ".pdf" when !options.Compress:
                                options.Compress = true;
                                return this.Recognize(fileName, options);
                        }
                        throw;
                    }
                    // ProcessResults needs the unit's PdfDocument before the using declarations
                    // dispose it at the end of this iteration.
                    var result = ProcessResults(results, inputDocument);
                    ocrResults.Add(result);
                }

                return ocrResults.ToArray();
            }
            catch (ExternalPdfSplitRequiredException)
            {
                // Without this clause, the catch below would wrap this exception in OcrException.
                throw;
            }
            catch (Exception ex)
            {
                throw new WeldeRia.MK.Ocr.Proxy.Generic.OcrException("Wystąpił problem w trakcie przetwarzania OCR: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// One unit to recognise. When IsImage is true, ImageData holds the bytes given to OCR;
        /// otherwise BinaryData does.
        /// </summary>
        class InputDocument
        {
            public bool IsImage { get; set; }

            /// <summary>
            /// PDF bytes of the unit, copied to OcrResult.BinaryData.
            /// </summary>
            public byte[] BinaryData { get; set; }

            /// <summary>
            /// Image bytes sent to OCR, set only when IsImage is true.
            /// </summary>
            public byte[] ImageData { get; set; }

            /// <summary>
            /// True only for units made by splitting pages.
            /// </summary>
            public bool SaveAfterRecognition { get; set; }

            /// <summary>
            /// Null when the file could not be opened as a PDF; disposed after the unit is read.
            /// </summary>
            public PdfDocument PdfDocument { get; set; }
        }

        /// <summary>
        /// Decides from PageHandling whether each PDF page becomes a separate unit. OneDocument
        /// never splits, OneDocumentPerPage always does, Ask depends on the page count, and any
        /// other value does not split.
        /// </summary>
        private bool IsPageSplitRequired(PdfDocument pdf, WeldeRia.MK.Ocr.Proxy.Generic.Options options)
        {
            switch (options.PageHandling)
            {
                case WeldeRia.MK.Ocr.Proxy.Generic.PageHandling.Ask:
                    {
                        switch (pdf.PageCount)
                        {
                            // A PDF reporting zero pages ends Recognize with
                            // ExternalPdfSplitRequiredException.
                            case 0:
                                {
                                    throw new ExternalPdfSplitRequiredException();
                                }

                            case 1:
                                {
                                    return false;
                                }

                            default:
                                {
                                    // Blocks on a Yes/No dialog asking whether every one of the N
                                    // pages holds a separate document. Yes, which is also the
                                    // default button, means split.
                                    var userResult = System.Windows.Forms.MessageBox.Show(
                                        string.Format("Dokument PDF zawiera {0} stron. Czy na każdej stronie znajduje się oddzielny dokument?", pdf.PageCount),
                                        "Pytanie",
                                        System.Windows.Forms.MessageBoxButtons.YesNo,
                                        System.Windows.Forms.MessageBoxIcon.Question,
                                        System.Windows.Forms.MessageBoxDefaultButton.Button1);

                                    return userResult == System.Windows.Forms.DialogResult.Yes;
                                }
                        }
                    }

                case WeldeRia.MK.Ocr.Proxy.Generic.PageHandling.OneDocument:
                    {
                        return false;
                    }

                case WeldeRia.MK.Ocr.Proxy.Generic.PageHandling.OneDocumentPerPage:
                    {
                        return true;
                    }
            }
            return false;
        }

        /// <summary>
        /// Maps the engine result into the model: text, PDF-layer text, the unit's bytes and save
        /// flag, then the page, paragraph, line and word tree with their rectangles.
        /// </summary>
        private OcrResult ProcessResults(IronOcr.OcrResult results, InputDocument inputDocument)
        {
            var result = new OcrResult
            {
                Text = results.Text
            };

            try
            {
                // Text comes from the unit's PDF document. A null document, or any of the three
                // caught exceptions, gives an empty string instead of failing the result.
                result.PdfText = inputDocument.PdfDocument?.ExtractAllText() ?? "";
            }
            catch (NullReferenceException)
            {
                result.PdfText = "";
            }
            catch (InvalidOperationException)
            {
                result.PdfText = "";
            }
            catch (InvalidCastException)
            {
                result.PdfText = "";
            }

            result.SaveAfterRecognition = inputDocument.SaveAfterRecognition;
            result.BinaryData = inputDocument.BinaryData;

            foreach (var page in results.Pages)
            {
                // Page bounds start at the origin and use the engine page's width and height,
                // which IsOnLeftSide and IsOnRightSide compare against.
                var ocrPage = new OcrPage { Location = new OcrRectangle(0, 0, page.Width, page.Height) };
                foreach (var paragraph in page.Paragraphs)
                {
                    var ocrParagraph = new OcrParagraph { Location = new OcrRectangle(paragraph.Location) };
                    foreach (var line in paragraph.Lines)
                    {
                        // Line text is taken from the engine as is, not rebuilt from the words,
                        // while paragraph and page text are derived from the lines.
                        var ocrLine = new OcrLine { Location = new OcrRectangle(line.Location), Text = line.Text };
                        foreach (var word in line.Words)
                        {
                            ocrLine.Words.Add(new OcrWord { Location = new OcrRectangle(word.Location), Text = word.Text });
                        }
                        ocrParagraph.Lines.Add(ocrLine);
                    }

                    ocrPage.Paragraphs.Add(ocrParagraph);
                }

                result.Pages.Add(ocrPage);
            }

            return result;
        }

        /// <summary>
        /// Draws the image into a new bitmap of the given size with high-quality bicubic settings,
        /// keeping its resolution. The caller owns the returned bitmap and must dispose it.
        /// </summary>
        public static System.Drawing.Bitmap ResizeImage(System.Drawing.Image image, int width, int height)
        {
            var destRect = new System.Drawing.Rectangle(0, 0, width, height);
            var destImage = new System.Drawing.Bitmap(width, height);

            destImage.SetResolution(image.HorizontalResolution, image.VerticalResolution);

            using (var graphics = System.Drawing.Graphics.FromImage(destImage))
            {
                graphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

                using (var wrapMode = new System.Drawing.Imaging.ImageAttributes())
                {
                    // Mirrored tiling gives edge samples neighbouring pixels to draw from, so the
                    // borders don't blend into an empty surround.
                    wrapMode.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);
                    graphics.DrawImage(image, destRect, 0, 0, image.Width, image.Height, System.Drawing.GraphicsUnit.Pixel, wrapMode);
                }
            }

            return destImage;
        }

    }
}
