namespace WeldeRia.MK.Ocr.Proxy.MK
{
    using System.Collections.Generic;

    /// <summary>
    /// Countries an address on an invoice may end with: the member states of the European Union.
    /// </summary>
    public class CountriesRepository
    {
        public IList<string> GetCountries()
        {
            return new[]
            {
                "Austria", "Belgia", "Bułgaria", "Chorwacja", "Cypr", "Czechy", "Dania", "Estonia", "Finlandia",
                "Francja", "Grecja", "Hiszpania", "Holandia", "Irlandia", "Litwa", "Luksemburg", "Łotwa", "Malta",
                "Niemcy", "Polska", "Portugalia", "Rumunia", "Słowacja", "Słowenia", "Szwecja", "Węgry", "Włochy"
            };
        }
    }
}
