/*
 * Data contracts that map the document service's JSON: documents, line items, per-rate VAT rows,
 * the user's companies and structured addresses. Document implements IDocument. Its members
 * without DataMember are computed from the serialized ones: customer fields are flattened out of
 * the nested Contractor and Address, and fixed-rate net and VAT totals are looked up in
 * DocumentVats.
 */
namespace WeldeRia.MK.Ocr.skanujfakture.pl.Model
{
    using WeldeRia.MK.Ocr.Generic.Model;
    using System;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// One invoice line as the service sends it. Net, Vat and Gross are read as given and are not
    /// recalculated from Quantity and NetPrice.
    /// </summary>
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
        /// The JSON key is plural ("units") while the property is singular; serialization follows
        /// the DataMember name.
        /// </summary>
        [DataMember(Name = "units")]
        public string Unit { get; set; }

        [DataMember(Name = "quantity")]
        public decimal Quantity { get; set; }

        [DataMember(Name = "netPrice")]
        public decimal NetPrice { get; set; }

        [DataMember(Name = "vatRate")]
        public Rate VatRate { get; set; }

        [DataMember(Name = "net")]
        public decimal Net { get; set; }

        [DataMember(Name = "vat")]
        public decimal Vat { get; set; }

        [DataMember(Name = "gross")]
        public decimal Gross { get; set; }
    }

    /// <summary>
    /// One row of the per-rate VAT summary. Document's Net and Vat helpers search an array of these
    /// by Rate.Value.
    /// </summary>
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
        /// Mapped from "brutto", unlike DocumentItem.Gross, which uses "gross".
        /// </summary>
        [DataMember(Name = "brutto")]
        public decimal Gross { get; set; }

        [DataMember(Name = "countVat")]
        public int CountVat { get; set; }
    }

    /// <summary>
    /// One company from the current user's company list, with "contractor" as its contract name.
    /// SkanujFaktureApi matches it by Contractor.Nip and puts Id into document URLs.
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

    /// <summary>
    /// Element type of the /users/currentUser/companies array; the company sits one level down.
    /// </summary>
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

        [DataMember(Name = "post")]
        public City Post { get; set; }

        [DataMember(Name = "street")]
        public Street Street { get; set; }

        [DataMember(Name = "houseNumber")]
        public string HouseNumber { get; set; }

        [DataMember(Name = "apartmentNumber")]
        public string ApartmentNumber { get; set; }
    }

    /// <summary>
    /// Members without DataMember are computed on read and are left out when DataContractSerializer
    /// writes this type.
    /// </summary>
    [DataContract(Name = "document")]
    public class Document : IDocument
    {
        /// <summary>
        /// True for every InvoiceType other than exactly "PURCHASE", including null or a
        /// differently cased value.
        /// </summary>
        public Boolean IsSale { get { return InvoiceType != "PURCHASE"; } }

        [DataMember(Name = "id")]
        public string Id { get; set; }

        /// <summary>
        /// Dates stay as the raw strings the service sends; nothing here parses them.
        /// </summary>
        [DataMember(Name = "createDate")]
        public string CreateDate { get; set; }

        [DataMember(Name = "documentType")]
        public DocumentType DocumentType { get; set; }

        [DataMember(Name = "number")]
        public string Number { get; set; }

        [DataMember(Name = "date")]
        public string Date { get; set; }

        [DataMember(Name = "operationDate")]
        public string EventDate { get; set; }

        [DataMember(Name = "inputDate")]
        public string InputDate { get; set; }

        [DataMember(Name = "postingDate")]
        public string PostingDate { get; set; }

        [DataMember(Name = "paymentDate")]
        public string PaymentDate { get; set; }

        /// <summary>
        /// Header totals come straight from the "netto", "vat" and "brutto" keys and are not summed
        /// from the items or VAT rows.
        /// </summary>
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

        public string CustomerName { get { return Contractor?.Name; } }

        public string CustomerAddress
        {
            get
            {
                // Null parts concatenate as empty strings. Example: street "Main", house "5",
                // apartment "2" gives "Main 5/2"; an empty apartment gives "Main 5"; no contractor
                // gives " ".
                return Contractor?.Address?.Street?.Name + " " + Contractor?.Address?.HouseNumber + (string.IsNullOrEmpty(Contractor?.Address?.ApartmentNumber) ? "" : "/" + Contractor?.Address?.ApartmentNumber);
            }
        }

        public string CustomerCity { get { return Contractor?.Address?.City?.Name; } }

        public string CustomerPostalCode { get { return Contractor?.Address?.PostCode?.Name; } }

        /// <summary>
        /// Always null, because no country field is mapped.
        /// </summary>
        public string CustomerCountry { get { return null; } }

        public string CustomerTaxIdentificationNumber { get { return Contractor?.Nip; } }

        [DataMember(Name = "companyEntity")]
        public CompanyEntity CompanyEntity { get; set; }

        [DataMember(Name = "documentStatus")]
        public DocumentStatus DocumentStatus { get; set; }

        [DataMember(Name = "currency")]
        public Currency CurrencyObject { get; set; }

        public string Currency { get { return CurrencyObject.Name; } }

        [DataMember(Name = "exchange")]
        public decimal CurrencyExchangeRate { get; set; }

        [DataMember(Name = "createUser")]
        public object CreateUser { get; set; }

        [DataMember(Name = "scan")]
        public string Scan { get; set; }

        [DataMember(Name = "attributes")]
        public Attribute[] Attributes { get; set; }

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
        /// Shortcuts for 23, 8 and 0 only; rows with any other rate in DocumentVats are not exposed
        /// by these properties.
        /// </summary>
        public decimal Net23 { get { return Net(23); } }

        public decimal Vat23 { get { return Vat(23); } }

        public decimal Net8 { get { return Net(8); } }

        public decimal Vat8 { get { return Vat(8); } }

        public decimal Net0 { get { return Net(0); } }

        public decimal Vat0 { get { return Vat(0); } }

        #region Private

        /// <summary>
        /// Returns the Net of the first DocumentVats row whose Rate.Value equals rate. A null
        /// array, null rows or rates, or no match all yield 0.00. Example: with rows for 23 and 8,
        /// Net0 is 0.00, and if two rows share rate 23, only the first counts.
        /// </summary>
        private decimal Net(decimal rate)
        {
            return DocumentVats?.Where(o => o?.Rate?.Value == rate)?.FirstOrDefault()?.Net ?? 0.00m;
        }

        /// <summary>
        /// Same lookup as Net, but returns the matched row's Vat.
        /// </summary>
        private decimal Vat(decimal rate)
        {
            return DocumentVats?.Where(o => o?.Rate?.Value == rate)?.FirstOrDefault()?.Vat ?? 0.00m;
        }

        #endregion Private
    }
}
