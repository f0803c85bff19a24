namespace WeldeRia.MK.Ocr.Proxy.Generic.Formatters
{
    /// <summary>
    /// Marks a query object that a formatter in FormattersCollection turns into URL parameters.
    /// </summary>
    public interface IUrlFormattable
    {
    }
}
