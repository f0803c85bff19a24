namespace WeldeRia.MK.Ocr.Proxy.Generic
{
    /// <summary>
    /// Decides how a multi-page scan is split into documents.
    /// </summary>
    public enum PageHandling
    {
        /// <summary>
        ///     Zapytaj użytkownika
        /// </summary>
        Ask,

        /// <summary>
        ///     Jeden dokument
        /// </summary>
        OneDocument,

        /// <summary>
        ///     Jeden dokument na stronę
        /// </summary>
        OneDocumentPerPage
    }
}
