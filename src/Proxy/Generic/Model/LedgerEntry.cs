namespace WeldeRia.MK.Ocr.Proxy.Generic.Model
{
    /// <summary>
    /// One ledger entry for the accounting program: the recognized document's fields by name.
    /// </summary>
    public class LedgerEntry : Document
    {
    }
}
