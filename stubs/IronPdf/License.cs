// Stand-in for IronPdf's licence (commercial, not served by any registry here). It never
// accepts a key: no key is valid for this stand-in.
namespace IronPdf
{
    public static class License
    {
        public static string LicenseKey { get; set; }

        public static bool IsLicensed
        {
            get { return false; }
        }
    }
}
