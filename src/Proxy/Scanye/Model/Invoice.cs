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
        /// Our own tax number. It is not part of the contract and is filled in by the caller before
        /// conversion.
        /// </summary>
        public String SelfTaxNo { get; set; }

        /// <summary>
        /// Returns the counterparty. If the payee tax number equals ours (dashes ignored), the
        /// payer is returned; otherwise the payee is. When both numbers are null they compare
        /// equal, and the payer is chosen.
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

        private AmountsPerRate GetAmountPerRate(Decimal rate)
        {
            return Data?
                .AmountsPerRate?
                .FirstOrDefault(o => (o?.Rate?.Value?.IsDigitsOnly() == true) && Convert.ToDecimal(o?.Rate?.Value) == rate);
        }

        private Decimal NetExempt
        {
            get
            {
                var czwolnione = Data?
                .AmountsPerRate?
                .FirstOrDefault(o => o?.Rate?.Value == "zw");

                return Convert.ToDecimal(czwolnione?.Net?.Value ?? "0.00", CultureInfo.InvariantCulture);
            }
        }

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

        private String HasVatTag(String code)
        {
            // The codes are comma-separated. They are split without trimming, so "SW, TP" yields "
            // TP", which does not match.
            var purchaseVATMarginRaw = Data?.Accounting?.Jpk?.PurchaseProcedureCodes?.Value?.Split(',').ToList();
            var salesVATMarginRaw = Data?.Accounting?.Jpk?.SalesProcedureCodes?.Value?.Split(',').ToList();
            // GTU codes are prefixed here, e.g. "01" becomes "GTU_01", to match the column names.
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
        /// Builds one register entry. Rate 23 goes to the *22 columns and rate 8 to the *7 columns;
        /// KURS is always "1".
        /// </summary>
        internal LedgerEntry CreateDocument()
        {
            LedgerEntry w = new LedgerEntry();

            w["NUMER_DOK"] = Data?.InvoiceNo?.Value;
            w["DATA"] = Data?.Dates?.Issue?.Value;
            w["DATA_OTRZ"] = Data?.Accounting?.ReceptionDate?.Value;
            w["DATA_ZDAR"] = Data?.Dates?.Purchase?.Value;

            w["NIP"] = Customer?.TaxNo?.Value;
            w["WALUTA"] = Data?.Currency?.Value;
            w["KURS"] = "1";

            w["NETTO22"] = Net(23M);
            w["VAT22"] = Vat(23M);
            w["NETTO7"] = Net(8M);
            w["VAT7"] = Vat(8M);
            w["NETTO0"] = Net(0M);
            w["NETTOZWOL"] = NetExempt;
            w["NETTO_NP"] = NetIsNotSubjectToVat;
            w["OPIS"] = Data?.Accounting?.Description?.Value;

            // A sale if we are the payee; otherwise the accounting sales flag decides.
            w["SPRZEDAZ"] = Data?.Payee?.TaxNo?.Value?.Replace("-", "") == SelfTaxNo?.Replace("-", "") ? "1" : Data?.Accounting?.Sales?.Value == "true" ? "1" : "0";
            // The purchase invoice type takes precedence over the sales type; empty when both are
            // absent.
            w["OZN_VAT"] = Data?.Accounting?.Jpk?.PurchaseInvoiceType?.Value ?? Data?.Accounting?.Jpk?.SalesInvoiceType?.Value ?? "";
            w["GTU_01"] = HasVatTag("GTU_01");
            w["GTU_02"] = HasVatTag("GTU_02");
            w["GTU_03"] = HasVatTag("GTU_03");
            w["GTU_04"] = HasVatTag("GTU_04");
            w["GTU_05"] = HasVatTag("GTU_05");
            w["GTU_06"] = HasVatTag("GTU_06");
            w["GTU_07"] = HasVatTag("GTU_07");
            w["GTU_08"] = HasVatTag("GTU_08");
            w["GTU_09"] = HasVatTag("GTU_09");
            w["GTU_10"] = HasVatTag("GTU_10");
            w["GTU_11"] = HasVatTag("GTU_11");
            w["GTU_12"] = HasVatTag("GTU_12");
            w["GTU_13"] = HasVatTag("GTU_13");
            w["SW"] = HasVatTag("SW");
            w["EE"] = HasVatTag("EE");
            w["TP"] = HasVatTag("TP");
            w["TT_WNT"] = HasVatTag("TT_WNT");
            w["TT_D"] = HasVatTag("TT_D");
            w["MR_T"] = HasVatTag("MR_T");
            w["MR_UZ"] = HasVatTag("MR_UZ");
            w["I_42"] = HasVatTag("I_42");
            w["I_63"] = HasVatTag("I_63");
            w["B_SPV"] = HasVatTag("B_SPV");
            // The column name differs from the code looked up, e.g. B_SPV_DOST is looked up as
            // B_SPV_DOSTAWA.
            w["B_SPV_DOST"] = HasVatTag("B_SPV_DOSTAWA");
            w["B_MPV_PROW"] = HasVatTag("B_MPV_PROWIZJA");

            return w;
        }
    }
}
