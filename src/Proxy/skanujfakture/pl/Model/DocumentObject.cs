/*
 * Data contracts for the document JSON that skanujfakture.pl returns, plus the mapping of one
 * recognized document onto a LedgerEntry. Document is the root type. It nests the contractor, the
 * company entity, the status, the per-rate VAT summary rows and the line items. CreateDocument
 * copies header fields and the contractor's address into fixed entry keys as they are, and fills
 * the amount keys from the DocumentVats rows through Net and Vat. The DataMember names, not the C#
 * property names, are the keys the payload must use, so renaming a property is safe but changing a
 * Name value is not.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using WeldeRia.MK.Ocr.Proxy.Generic;
using WeldeRia.MK.Ocr.Proxy.Generic.Model;

namespace WeldeRia.MK.Ocr.Proxy.skanujfakture.pl.Model
{
    [DataContract(Name = "documentItem")]
    public class DocumentItem
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "ordinalNumber")]
        public int OrdinalNumber { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        /// <summary>
        /// The JSON key is "units" while the property is singular, so the payload key must stay as
        /// written here.
        /// </summary>
        [DataMember(Name = "units")]
        public string Unit { get; set; }

        [DataMember(Name = "quantity")]
        public decimal Quantity { get; set; }

        [DataMember(Name = "netPrice")]
        public decimal NetPrice { get; set; }

        /// <summary>
        /// Rate comes from the generic model; Document.Net and Vat match VAT summary rows on its
        /// Value, not on line items.
        /// </summary>
        [DataMember(Name = "vatRate")]
        public Rate VatRate { get; set; }

        [DataMember(Name = "net")]
        public decimal Net { get; set; }

        [DataMember(Name = "vat")]
        public decimal Vat { get; set; }

        [DataMember(Name = "gross")]
        public decimal Gross { get; set; }
    }

    [DataContract(Name = "documentVat")]
    public class DocumentVat
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "documentId")]
        public int DocumentId { get; set; }

        [DataMember(Name = "ordinalNumber")]
        public int OrdinalNumber { get; set; }

        [DataMember(Name = "isVat")]
        public bool IsVat { get; set; }

        [DataMember(Name = "rate")]
        public Rate Rate { get; set; }

        [DataMember(Name = "net")]
        public decimal Net { get; set; }

        [DataMember(Name = "vat")]
        public decimal Vat { get; set; }

        /// <summary>
        /// The summary row carries its gross total under "brutto", unlike DocumentItem, which uses
        /// "gross".
        /// </summary>
        [DataMember(Name = "brutto")]
        public decimal Gross { get; set; }

        [DataMember(Name = "countVat")]
        public int CountVat { get; set; }
    }

    /// <summary>
    /// The contract name "contractor" belongs to the account's own company. Its Contractor member
    /// holds the tax ID that Recognize matches against the caller's NIP.
    /// </summary>
    [DataContract(Name = "contractor")]
    public class Company
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "contractor")]
        public Contractor Contractor { get; set; }

        [DataMember(Name = "dateTo")]
        public string DateTo { get; set; }

        [DataMember(Name = "numberScannedDocuments")]
        public int NumberScannedDocuments { get; set; }

        [DataMember(Name = "email")]
        public string Email { get; set; }
    }

    [DataContract(Name = "companyEntity")]
    public class CompanyEntity
    {
        [DataMember(Name = "company")]
        public Company Company { get; set; }
        [DataMember(Name = "isGuest")]
        public bool IsGuest { get; set; }
    }

    [DataContract(Name = "address")]
    public class Address
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "city")]
        public City City { get; set; }

        [DataMember(Name = "community")]
        public Community Community { get; set; }

        [DataMember(Name = "province")]
        public Province Province { get; set; }

        [DataMember(Name = "state")]
        public State State { get; set; }

        [DataMember(Name = "postCode")]
        public PostCode PostCode { get; set; }

        /// <summary>
        /// Post reuses the City type, so a separate post town is read with the same shape as City.
        /// </summary>
        [DataMember(Name = "post")]
        public City Post { get; set; }

        [DataMember(Name = "street")]
        public Street Street { get; set; }

        [DataMember(Name = "houseNumber")]
        public string HouseNumber { get; set; }

        [DataMember(Name = "apartmentNumber")]
        public string ApartmentNumber { get; set; }
    }

    [DataContract(Name = "document")]
    public class Document
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "createDate")]
        public string CreateDate { get; set; }

        [DataMember(Name = "documentType")]
        public DocumentType DocumentType { get; set; }

        [DataMember(Name = "number")]
        public string Number { get; set; }

        [DataMember(Name = "date")]
        public string Date { get; set; }

        /// <summary>
        /// The payload key "operationDate" is bound to EventDate, which CreateDocument writes to
        /// the event-date entry key.
        /// </summary>
        [DataMember(Name = "operationDate")]
        public string EventDate { get; set; }

        [DataMember(Name = "inputDate")]
        public string InputDate { get; set; }

        [DataMember(Name = "postingDate")]
        public string PostingDate { get; set; }

        [DataMember(Name = "paymentDate")]
        public string PaymentDate { get; set; }

        [DataMember(Name = "netto")]
        public decimal NetAmount { get; set; }

        [DataMember(Name = "vat")]
        public decimal VatAmount { get; set; }

        [DataMember(Name = "brutto")]
        public decimal GrossAmount { get; set; }

        [DataMember(Name = "amountToPay")]
        public decimal ToPay { get; set; }

        [DataMember(Name = "contractor")]
        public Contractor Contractor { get; set; }

        [DataMember(Name = "companyEntity")]
        public CompanyEntity CompanyEntity { get; set; }

        [DataMember(Name = "documentStatus")]
        public DocumentStatus DocumentStatus { get; set; }

        /// <summary>
        /// The raw currency object is bound here; the string Currency below has no DataMember and
        /// is derived from it rather than deserialized.
        /// </summary>
        [DataMember(Name = "currency")]
        public Currency CurrencyObject { get; set; }

        public string Currency { get => CurrencyObject.Name; }

        [DataMember(Name = "exchange")]
        public decimal CurrencyExchangeRate { get; set; }

        [DataMember(Name = "createUser")]
        public object CreateUser { get; set; }

        [DataMember(Name = "scan")]
        public string Scan { get; set; }

        [DataMember(Name = "attributes")]
        public Model.Attribute[] Attributes { get; set; }

        [DataMember(Name = "documentVats")]
        public DocumentVat[] DocumentVats { get; set; }

        [DataMember(Name = "ocrs")]
        public Ocr[] Ocr { get; set; }

        [DataMember(Name = "invoiceType")]
        public string InvoiceType { get; set; }

        [DataMember(Name = "documentItems")]
        public DocumentItem[] DocumentItems { get; set; }

        [DataMember(Name = "duplicate")]
        public int Duplicate { get; set; }

        /// <summary>
        /// Returns the net amount of the first VAT summary row whose rate equals the argument, or
        /// 0.00 when DocumentVats is null or no row matches. For example, rows {23: net 100} and
        /// {8: net 50} give Net(23) = 100 and Net(5) = 0.
        /// </summary>
        private decimal Net(decimal rate)
        {
            return this.DocumentVats?.Where(o => o?.Rate?.Value == rate)?.FirstOrDefault()?.Net ?? 0.00m;
        }

        /// <summary>
        /// Same lookup as Net, but it returns that row's VAT amount. With rows {23: vat 23} it
        /// gives Vat(23) = 23 and Vat(0) = 0.
        /// </summary>
        private decimal Vat(decimal rate)
        {
            return this.DocumentVats?.Where(o => o?.Rate?.Value == rate)?.FirstOrDefault()?.Vat ?? 0.00m;
        }

        /// <summary>
        /// Builds one ledger entry from this document. The date strings go in exactly as the
        /// service sent them, with no parsing. The contractor fields are null-propagated, so a
        /// document without a contractor still yields an entry with null values.
        /// </summary>
        internal LedgerEntry CreateDocument() {
            LedgerEntry entry = new LedgerEntry();
            entry["NUMER_DOK"] = Number;
            entry["DATA"] = Date;
            entry["DATA_ZDAR"] = EventDate;
            entry["NIP"] = Contractor?.Nip;
            // The amount keys are filled by rate: the "22" keys take the 23 rate, the "7" keys
            // take the 8 rate, and NETTO0 takes the 0 rate. A missing rate row gives 0.
            entry["NETTO22"] = Net(23);
            entry["VAT22"] = Vat(23);
            entry["NETTO7"] = Net(8);
            entry["VAT7"] = Vat(8);
            entry["NETTO0"] = Net(0);
            // Any InvoiceType other than exactly "PURCHASE", including null, marks the entry as a
            // sale.
            entry["SPRZEDAZ"] = InvoiceType != "PURCHASE";
            entry["NAZWA_PEL"] = Contractor?.Name;
            // Street and house number are joined with a space, and "/apartment" is appended only
            // when an apartment number is present. For example, street "Polna", house "5" and
            // apartment "2" give "Polna 5/2", and with no apartment "Polna 5". With no address at
            // all the result is a single space.
            entry["ADRES"] = $"{Contractor?.Address?.Street?.Name} {Contractor?.Address?.HouseNumber}{(!string.IsNullOrEmpty(Contractor?.Address?.ApartmentNumber) ? "/" + Contractor?.Address?.ApartmentNumber : "")}";
            entry["MIASTO"] = Contractor?.Address?.City?.Name;
            entry["KOD"] = Contractor?.Address?.PostCode?.Name;

            return entry;
        }
    }
}
