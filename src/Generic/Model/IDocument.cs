/*
 * Declares read-only views of recognized data. A document carries its dates and customer details
 * as strings, an exchange rate and three net/VAT amount pairs as decimals, and a flag marking a
 * sale.
 */
using WeldeRia.MK.Ocr.Generic.Model;

namespace WeldeRia.MK.Ocr.Generic.Model
{
    public interface IDocument
    {
        string Number { get; }
        string Date { get; }
        string PostingDate { get; }
        string EventDate { get; }
        string CustomerName { get; }
        string CustomerAddress { get; }
        string CustomerCity { get; }
        string CustomerPostalCode { get; }
        string CustomerCountry { get; }
        string CustomerTaxIdentificationNumber { get; }
        string PaymentDate { get; }
        string Currency { get; }
        decimal CurrencyExchangeRate { get; }
        decimal Net23 { get; }
        decimal Vat23 { get; }
        decimal Net8 { get; }
        decimal Vat8 { get; }
        decimal Net0 { get; }
        decimal Vat0 { get; }
        bool IsSale { get; }
    }

    /// <summary>
    /// One page of a paged result: the total count, the number of pages, the current page and that
    /// page's items.
    /// </summary>
    public interface IPageResponse<T>
    {
        int Count { get; }
        int Pages { get; }
        int Page { get; }
        T[] List { get; }
    }
}
