// Stand-in for IronOcr's settings (commercial, not served by any registry here): the values
// IronTesseract hands to Debian's tesseract.
namespace IronOcr
{
    /// <summary>
    /// The value is tesseract's language name.
    /// </summary>
    public enum OcrLanguage
    {
        PolishBest
    }

    public enum TesseractVersion
    {
        Tesseract5
    }

    /// <summary>
    /// Values are tesseract's --oem numbers. The combined mode asks for the engines that the
    /// installed language data holds (3), as Debian's data holds the LSTM engine alone.
    /// </summary>
    public enum TesseractEngineMode
    {
        TesseractLstmCombined = 3
    }

    /// <summary>
    /// Values are tesseract's --psm numbers.
    /// </summary>
    public enum TesseractPageSegmentationMode
    {
        Auto = 3
    }

    public class TesseractConfiguration
    {
        public TesseractVersion TesseractVersion { get; set; }

        public TesseractEngineMode EngineMode { get; set; }

        public TesseractPageSegmentationMode PageSegmentationMode { get; set; }

        public bool ReadBarCodes { get; set; }

        public bool RenderSearchablePdfsAndHocr { get; set; }

        public string BlackListCharacters { get; set; }
    }

    /// <summary>
    /// Licence of the stand-in: no key is valid for it, so it never reports a licence.
    /// </summary>
    public static class Installation
    {
        public static string LicenseKey { get; set; }

        public static bool IsLicensed
        {
            get { return false; }
        }
    }
}
