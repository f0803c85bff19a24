/*
 * Points the client at the service's test environment by overriding both base addresses with fixed
 * values, without consulting app settings.
 */
namespace WeldeRia.MK.Ocr.Proxy.Scanye
{
    public class ScanyeTestApi : ScanyeApi
    {
        public override string Url
        {
            get
            {
                return "https://api-test.scanye.pl";
            }
        }

        protected override string Web
        {
            get
            {
                return "https://app-test.scanye.pl";
            }
        }
    }
}
