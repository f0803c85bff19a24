/*
 * Turns one recognized invoice from the OCR service into a LedgerEntry keyed by ledger column
 * names. The deserialized members hold raw text. SelfTaxNo has to be set before CreateDocument,
 * because both the customer choice and the sales flag compare the payee's tax number with it.
 * CreateDocument converts the per-rate net and VAT amounts to decimals and sets each procedure and
 * GTU code to "1" or "0" through HasVatTag.
 */
using WeldeRia.MK.Ocr.Proxy.Generic;
using WeldeRia.MK.Ocr.Proxy.Generic.Model;
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;

namespace WeldeRia.MK.Ocr.Proxy.Scanye.Model
{
    [DataContract(Name = "invoice")]
    public class Invoice
    {
        [DataMember(Name = "id")]
        public String Id { get; set; }

        [DataMember(Name = "owner")]
        public String Owner { get; set; }

        [DataMember(Name = "numPages")]
        public Int32 NumPages { get; set; }

        [DataMember(Name = "dateCreated")]
        public String DateCreated { get; set; }

        [DataMember(Name = "dateSucceeded")]
        public String DateSucceeded { get; set; }

        /// <summary>
        /// RUNNING, SUCCESS, ERROR
        /// </summary>
        [DataMember(Name = "status")]
        public String Status { get; set; }

        [DataMember(Name = "data")]
        public InvoiceData Data { get; set; }

        /// <summary>
        /// The caller's own tax number, which is not part of the data contract. Hyphens are ignored
        /// when it is compared with the payee's number.
        /// </summary>
        public String SelfTaxNo { get; set; }

        /// <summary>
        /// When the payee is the caller (for example, "123-456-78-90" and "1234567890" match once
        /// hyphens are removed), the payer is the customer. Otherwise the payee is the customer.
        /// Two null tax numbers also count as equal.
        /// </summary>
        public Company Customer
        {
            get
            {
                //Jeżeli odczytujemy własną WE to 
                if (Data?.Payee?.TaxNo?.Value?.Replace("-", "") == SelfTaxNo?.Replace("-", ""))
                {
                    return Data?.Payer;
                }
                else
                {
                    return Data?.Payee;
                }
            }
        }

        private Decimal Net(Decimal rate)
        {
            // A missing rate row or value counts as 0.00. Amounts come with a dot, so they are
            // read in the invariant culture.
            return Convert.ToDecimal(GetAmountPerRate(rate)?.Net?.Value ?? "0.00", CultureInfo.InvariantCulture);
        }

        private Decimal Vat(Decimal rate)
        {
            return Convert.ToDecimal(GetAmountPerRate(rate)?.Vat?.Value ?? "0.00", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns the first row whose rate text passes IsDigitsOnly and converts to the requested
        /// rate, so "23" matches 23M. The IsDigitsOnly check runs first, so text rates such as "zw"
        /// never reach Convert.ToDecimal. Returns null when no row matches.
        /// </summary>
        private AmountsPerRate GetAmountPerRate(Decimal rate)
        {
            return Data?
                .AmountsPerRate?
                .FirstOrDefault(o => (o?.Rate?.Value?.IsDigitsOnly() == true) && Convert.ToDecimal(o?.Rate?.Value) == rate);
        }

        /// <summary>
        /// Net amount of the first row whose rate is "zw", or 0 when there is no such row. A value
        /// that is not a number makes Convert.ToDecimal throw FormatException.
        /// </summary>
        private Decimal NetExempt
        {
            get
            {
                var zwolnione = Data?
                .AmountsPerRate?
                .FirstOrDefault(o => o?.Rate?.Value == "zw");

                return Convert.ToDecimal(zwolnione?.Net?.Value ?? "0.00", CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Same lookup as NetExempt, for the rate "np".
        /// </summary>
        private Decimal NetIsNotSubjectToVat
        {
            get 
            {
                var wylacznieOdprowadzanePrzezNabywce = Data?
                .AmountsPerRate?
                .Where(o => o?.Rate?.Value == "np")
                .FirstOrDefault();

                return Convert.ToDecimal(wylacznieOdprowadzanePrzezNabywce?.Net?.Value ?? "0.00", CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Returns "1" when the code appears in the purchase procedure codes, the sales procedure
        /// codes or the GTU list, and "0" otherwise. The lists are split on commas without
        /// trimming, so an entry has to match exactly.
        /// </summary>
        private String HasVatTag(String code)
        {
            var purchaseVATMarginRaw = Data?.Accounting?.Jpk?.PurchaseProcedureCodes?.Value?.Split(',').ToList();
            var salesVATMarginRaw = Data?.Accounting?.Jpk?.SalesProcedureCodes?.Value?.Split(',').ToList();
            // GTU entries arrive without a prefix, so "01,12" becomes "GTU_01" and "GTU_12" before
            // matching.
            var gtuCodesRaw = Data?.Accounting?.Jpk?.GtuCodes?.Value?.Split(',').ToList().Select(o => "GTU_" + o);

            if (purchaseVATMarginRaw?.Contains(code) == true)
            {
                return "1";
            }
            else if(salesVATMarginRaw?.Contains(code) == true)
            {
                return "1";
            }
            else if (gtuCodesRaw?.Contains(code) == true)
            {
                return "1";
            }

            return "0";
        }

        /// <summary>
        /// Text fields are copied as received, amounts are stored as decimals and tags as the
        /// strings "1" or "0".
        /// </summary>
        internal LedgerEntry CreateDocument()
        {
            LedgerEntry entry = new LedgerEntry();

            entry["NUMER_DOK"] = Data?.InvoiceNo?.Value;
            entry["DATA"] = Data?.Dates?.Issue?.Value;
            entry["DATA_OTRZ"] = Data?.Accounting?.ReceptionDate?.Value;
            entry["DATA_ZDAR"] = Data?.Dates?.Purchase?.Value;

            // Tax number of whichever party Customer selects, which depends on SelfTaxNo.
            entry["NIP"] = Customer?.TaxNo?.Value;
            entry["WALUTA"] = Data?.Currency?.Value;
            // The exchange rate is fixed at "1", whatever currency is read.
            entry["KURS"] = "1";

            // NETTO22 and VAT22 take the row for rate 23, NETTO7 and VAT7 the row for rate 8, and
            // NETTO0 the row for rate 0. A missing row gives 0.
            entry["NETTO22"] = Net(23M);
            entry["VAT22"] = Vat(23M);
            entry["NETTO7"] = Net(8M);
            entry["VAT7"] = Vat(8M);
            entry["NETTO0"] = Net(0M);
            entry["NETTOZWOL"] = NetExempt;
            entry["NETTO_NP"] = NetIsNotSubjectToVat;
            entry["OPIS"] = Data?.Accounting?.Description?.Value;

            // "1" when the payee is the caller. Otherwise the accounting sales value decides, and
            // only the exact text "true" gives "1".
            entry["SPRZEDAZ"] = Data?.Payee?.TaxNo?.Value?.Replace("-", "") == SelfTaxNo?.Replace("-", "") ? "1" : Data?.Accounting?.Sales?.Value == "true" ? "1" : "0";
            // The purchase invoice type takes precedence over the sales type. With neither
            // present, the column gets an empty string.
            entry["OZN_VAT"] = Data?.Accounting?.Jpk?.PurchaseInvoiceType?.Value ?? Data?.Accounting?.Jpk?.SalesInvoiceType?.Value ?? "";
            entry["GTU_01"] = HasVatTag("GTU_01");
            entry["GTU_02"] = HasVatTag("GTU_02");
            entry["GTU_03"] = HasVatTag("GTU_03");
            entry["GTU_04"] = HasVatTag("GTU_04");
            entry["GTU_05"] = HasVatTag("GTU_05");
            entry["GTU_06"] = HasVatTag("GTU_06");
            entry["GTU_07"] = HasVatTag("GTU_07");
            entry["GTU_08"] = HasVatTag("GTU_08");
            entry["GTU_09"] = HasVatTag("GTU_09");
            entry["GTU_10"] = HasVatTag("GTU_10");
            entry["GTU_11"] = HasVatTag("GTU_11");
            entry["GTU_12"] = HasVatTag("GTU_12");
            entry["GTU_13"] = HasVatTag("GTU_13");
            entry["SW"] = HasVatTag("SW");
            entry["EE"] = HasVatTag("EE");
            entry["TP"] = HasVatTag("TP");
            entry["TT_WNT"] = HasVatTag("TT_WNT");
            entry["TT_D"] = HasVatTag("TT_D");
            entry["MR_T"] = HasVatTag("MR_T");
            entry["MR_UZ"] = HasVatTag("MR_UZ");
            entry["I_42"] = HasVatTag("I_42");
            entry["I_63"] = HasVatTag("I_63");
            entry["B_SPV"] = HasVatTag("B_SPV");
            // These two columns use shorter keys than the codes looked up.
            entry["B_SPV_DOST"] = HasVatTag("B_SPV_DOSTAWA");
            entry["B_MPV_PROW"] = HasVatTag("B_MPV_PROWIZJA");

            return entry;
        }
    }
}
