/*
 * Turns the OCR text of an invoice into a LedgerEntry. Parse cleans the text, then finds tax ids,
 * the document number, dates, payment data, the counterparty's address and amounts using keyword
 * and value regexes. It hands the candidates to a FindingResolver, which writes into the entry
 * under short field codes that later steps read back. IsBuyInvoice sets SPRZEDAZ from where the
 * company's own NIP sits, and ResolveCustomer reads the counterparty's name and address block.
 * Amounts are looked for per VAT rate first, then through fallbacks that each run only while the
 * running total is still zero.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using WeldeRia.MK.Ocr.Proxy.Generic.Model;
using WeldeRia.MK.Ocr.Proxy.MK.Model;

namespace WeldeRia.MK.Ocr.Proxy.MK
{
    using Generic = WeldeRia.MK.Ocr.Proxy.Generic;

    /// <summary>
    /// Every table is static and Parse is the only instance member, so an instance holds no state
    /// of its own. Parse does, however, rewrite Text and PdfText on the OcrResult it is given.
    /// </summary>
    public class OcrParser
    {

        /// <summary>
        /// Matches one tab, newline, carriage return or space. The nipPatterns spell the same class
        /// out inline instead of using this constant.
        /// </summary>
        internal const string whitespace = @"[\t\n\r ]";

        /// <summary>
        /// An amount with two decimals after a dot or comma, where spaces may group the integer
        /// digits and a minus may lead or trail, e.g. "1 234,56", "-12.00" or "99,90-". Parse fills
        /// the {currency} placeholder of its price patterns with this form.
        /// </summary>
        internal const string currency = @"-?[0-9][0-9 ]*[\.,][0-9]{2}-?";

        /// <summary>
        /// The European grouped form, e.g. "1.234.567,89": one to three digits, dot-separated
        /// thousand groups and a comma with two decimals. ParseDecimal recognises the same shape
        /// and drops the dots.
        /// </summary>
        internal const string alternativeCurrency = @"-?\d{1,3}(\.\d{3})*(,\d{2})-?";

        /// <summary>
        /// The US grouped form, e.g. "1,234.56", with comma thousands and dot decimals. The
        /// lookahead refuses a match whose two decimals are followed by another dot.
        /// </summary>
        internal const string usCurrency = @"\d{1,3}(,\d{3})*(\.\d{2})(?!\.)";

        /// <summary>
        /// Currency words accepted next to amounts in the price patterns. The group is
        /// non-capturing, so it adds no capture group beside the amount groups.
        /// </summary>
        internal const string currencySymbol = @"(?:PLN|zł|zl|EUR)";

        /// <summary>
        /// A 19xx or 20xx year, then month, then day, separated by dash, slash, dot or space. The
        /// month may drop its leading zero; the day may not.
        /// </summary>
        internal const string date = @"((19|20)\d\d[-/. ](0?[1-9]|1[012])[-/. ](0[1-9]|[12][0-9]|3[01]))";

        /// <summary>
        /// The day, month, year order with the same separators; here both day and month need two
        /// digits. It appears among the any-year forms of dateValueQualifiers.
        /// </summary>
        internal const string altdate = @"((0[1-9]|[12][0-9]|3[01])[-/. ](0[1-9]|1[012])[-/. ](19|20)\d\d)";

        /// <summary>
        /// One run of word characters and slashes. It is the generic single-word value shape.
        /// </summary>
        internal const string word = @"([\w/]+)";

        /// <summary>
        /// Sellers that get special handling. Parse matches an entry in one of three ways: by a
        /// non-empty Bdo equal to the first keyed BDO finding, by Nip against the resolved NIP, or,
        /// failing both, by finding its Recognizer text in the document. The matched entry then
        /// steers parsing: DocumentNumberLength penalises numbers of other lengths, NumberQualifier
        /// replaces the number search, TransactionType sets TYP_FAKT and NipCode sets NIP_KOD.
        /// FullPayment, Petrol and OnlyVatInvoice are read through IsWellKnown.
        /// </summary>
        internal static readonly Company[] wellKnownCompanies = new[]
        {
            new Company
            {
                // This is the only entry with DocumentNumberLength. Each number candidate for it
                // loses 25 points per character of difference from that length.
                Name = "SELGROS",
                Nip = "7811011998",
                Bdo = "000006431",
                DocumentNumberLength = 16
            },
            new Company
            {
                Name = "ORLEN",
                Nip = "7740001454",
                Bdo = "000007103",
                FullPayment = true,
                Petrol = true
            },
            new Company
            {
                Name = "SHELL",
                Nip = "5261009190",
                Bdo = null,
                FullPayment = true,
                Petrol = true
            },
            new Company
            {
                Name = "BP",
                Nip = "9720865431",
                FullPayment = true,
                Petrol = true
            },
            new Company
            {
                Name = "MEDIAEXPERT",
                Nip = "7671004218",
                Bdo = "000135672",
                FullPayment = true
            },
            new Company
            {
                Name = "TMOBILE",
                Nip = "5261040567"
            },
            new Company
            {
                Name = "LEASELINK",
                Nip = "5272698282"
            },
            new Company
            {
                Name = "ORANGE",
                Nip = "5260250995",
                Bdo = "000028832"
            },
            new Company
            {
                Name = "GOOGLE POLAND",
                Nip = "5252822767",
                FullPayment = true
            },
            new Company
            {
                Name = "GOOGLE IE",
                Nip = "6388047V",
                NipCode = "IE",
                FullPayment = true,
                TransactionType = 7
            },
            new Company
            {
                Name = "UBER EATS",
                Nip = "5252798081"
            },
            new Company
            {
                Name = "PKO LEASING",
                Nip = "7251735694",
                OnlyVatInvoice = false
            },
            new Company
            {
                Name = "LIDL",
                Nip = "7811897358",
                FullPayment = true
            },
            new Company
            {
                Name = "BIMS",
                Nip = "9532497460",
                Bdo = "000003716",
                NumberQualifier = @"(\d+ +(?:FV|FW) +\d+)"
            },
            new Company
            {
                Name = "FEMAX",
                Nip = "9570840115",
                NumberQualifier = @"Nr: ([\w/-]+ [\w/-]+)"
            },
            new Company
            {
                Name = "ZALANDO",
                Recognizer = "Dziękujemy za Twoje zakupy na Zalando!",
                FullPayment = true
            },
            new Company
            {
                Name = "MICROSOFT",
                Recognizer = "Nr w rejestrze VAT IE8256796U",
                Nip = "8256796U",
                NipCode = "IE",
                FullPayment = true,
                TransactionType = 7
            },
            new Company
            {
                Name = "AMAZON SERVICES",
                Nip = "19647148",
                NipCode = "LU",
                Recognizer = "LU19647148",
                FullPayment = true,
                TransactionType = 7
            }
        };

        /// <summary>
        /// Read from the local clock once, when the type initialises. Static initialisers run in
        /// textual order, so this field must stay above dateValueQualifiers, whose patterns embed
        /// its value. Assigning YEAR later changes none of those patterns. With YEAR = Y, the
        /// previous-year forms look for Y - 1 and the two-digit forms for Y % 100.
        /// </summary>
        public static int YEAR = DateTime.Now.Year;

        private static readonly string[] wordQualifiers = new[]
        {
            word
        };

        /// <summary>
        /// Value shape for the text after a Waluta or Currency key in Parse.
        /// </summary>
        private static readonly string[] currencySymbolValueQualifiers = new[]
        {
            @"[A-Z]{0-3}"
        };

        /// <summary>
        /// Amount shapes, each captured in group 1 between word boundaries: plain,
        /// European-grouped, US-grouped, and last an amount with optional decimals followed by "
        /// PLN", e.g. "150 PLN", whose suffix ParseDecimal strips. Parse uses them for
        /// amountFrequencies, the paid value and the totals lookups.
        /// </summary>
        private static readonly string[] currencyValueQualifiers = new[]
        {
            $@"\b({currency})\b",
            $@"\b({alternativeCurrency})\b",
            $@"\b({usCurrency})\b",

            $@"\b(-?[0-9][0-9 ]*([\.,][0-9]{{2}})?-? PLN)\b"
        };

        /// <summary>
        /// Amounts followed by a euro sign, zł, zl, PLN or EUR, or preceded by a dollar sign and a
        /// space. Parse maps the word of each finding to a currency code through
        /// ParseCurrencySymbol.
        /// </summary>
        private static readonly string[] currencyValueWithCurrencySymbolQualifiers = new[]
        {
            $@"\b?{alternativeCurrency} ?(€|zł|zl|PLN|EUR)",
            $@"(\$) \b?{alternativeCurrency}\b",
            $@"(\$) \b?{usCurrency}\b",

            $@"\b?{currency} ?(€|zł|zl|PLN|EUR)",
            $@"(\$) \b?{currency}"
        };

        /// <summary>
        /// Date shapes with a number passed to each Qualifier. Forms containing the current YEAR
        /// pass 5, the same forms with YEAR - 1 pass -5, and the any-year forms pass none. Those
        /// later forms cover numeric dates with dash, slash, dot or space separators, Polish month
        /// names (abbreviated, nominative and genitive), English month names, and two-digit years.
        /// </summary>
        private static readonly Qualifier[] dateValueQualifiers = new Qualifier[]
        {
            new Qualifier($@"\b({YEAR}[-/. ](0?[1-9]|1[012])[-/. ](0[1-9]|[12][0-9]|3[01]))\b", 5),
            new Qualifier($@"\b((0[1-9]|[12][0-9]|3[01])[-/. ](0?[1-9]|1[012])[-/. ]{YEAR})\b", 5),
            new Qualifier($@"\b(([1-9]|[12][0-9]|3[01])[-/. ](0?[1-9]|1[012])[-/. ]{YEAR})\b", 5),
            new Qualifier($@"\b(\d\d[-/. ](0[1-9]|1[012])[-/. ]{YEAR % 100})\b", 5),
            new Qualifier($@"\b(\d[-/. ](0[1-9]|1[012])[-/. ]{YEAR % 100})\b", 5),
            new Qualifier($@"\b({YEAR % 100}[-/. ](0[1-9]|1[012])[-/. ]\d\d)\b", 5),
            // Previous year
            new Qualifier($@"\b({YEAR - 1}[-/. ](0?[1-9]|1[012])[-/. ](0[1-9]|[12][0-9]|3[01]))\b", -5),
            new Qualifier($@"\b((0[1-9]|[12][0-9]|3[01])[-/. ](0[1-9]|1[012])[-/. ]{YEAR - 1})\b", -5),
            new Qualifier($@"\b(([1-9]|[12][0-9]|3[01])[-/. ](0?[1-9]|1[012])[-/. ]{YEAR - 1})\b", -5),
            new Qualifier($@"\b(\d\d[-/. ](0[1-9]|1[012])[-/. ]{YEAR - 1})\b", -5),
            new Qualifier($@"\b(\d[-/. ](0[1-9]|1[012])[-/. ]{YEAR - 1})\b", -5),
            new Qualifier($@"\b({YEAR - 1}[-/. ](0[1-9]|1[012])[-/. ]\d\d)\b", -5),
            // Any year
            new Qualifier(@"((19|20)\d\d[-/. ](0[1-9]|1[012])[-/. ](0[1-9]|[12][0-9]|3[01]))"),
            new Qualifier(altdate),
            new Qualifier(@"(([1-9]|0[1-9]|[12][0-9]|3[01]) (sty|lut|mar|kwi|maj|cze|lip|sie|wrz|paź|lis|gru),? (19|20)\d\d)"),
            new Qualifier(@"(([1-9]|0[1-9]|[12][0-9]|3[01]) (styczeń|luty|marzec|kwiecień|maj|czerwiec|lipiec|sierpień|wrzesień|październik|listopad|grudzień),? (19|20)\d\d)"),
            new Qualifier(@"(([1-9]|0[1-9]|[12][0-9]|3[01]) (stycznia|lutego|marca|kwietnia|maja|czerwca|lipca|sierpnia|września|października|listopada|grudnia),? (19|20)\d\d)"),
            new Qualifier(@"((19|20)\d\d (styczeń|luty|marzec|kwiecień|maj|czerwiec|lipiec|sierpień|wrzesień|październik|listopad|grudzień),? ([1-9]|0[1-9]|[12][0-9]|3[01]))"),
            new Qualifier(@"((19|20)\d\d (sty|lut|mar|kwi|maj|cze|lip|sie|wrz|paź|lis|gru),? ([1-9]|0[1-9]|[12][0-9]|3[01]))"),
            new Qualifier($@"\b(\d\d[-/. ](0[1-9]|1[012])[-/. ](0[1-9]|[12][0-9]|3[01]))\b"),
            new Qualifier($@"\b((0[1-9]|[12][0-9]|3[01])[-/. ](0[1-9]|1[012])[-/. ]\d\d)\b"),
            new Qualifier($@"\b(([1-9]|[12][0-9]|3[01])[-/. ](0[1-9]|1[012])[-/. ]\d\d)\b"),
            new Qualifier(@"((19|20)\d\d[-/. ]+(0[1-9]|1[012])[-/. ]+(0[1-9]|[12][0-9]|3[01]))"),
            new Qualifier(@"((0[1-9]|[12][0-9]|3[01])[-/. ]+(0[1-9]|1[012])[-/. ]+(19|20)\d\d)"),
            new Qualifier(@"((january|february|march|april|may|june|july|august|september|october|november|december) ([1-9]|0[1-9]|[12][0-9]|3[01]),? (19|20)\d\d)")
        };

        /// <summary>
        /// Keys that precede an issue date. Parse prefers them as the source for DATA. The generic
        /// "Date" key alone passes -5.
        /// </summary>
        private static readonly Qualifier[] dateQualifiers = new[]
        {
            new Qualifier("Data wystawienia: / Date of issue"),
            new Qualifier("Data wystawienia faktury"),
            new Qualifier("Data wystawienia"),
            new Qualifier("Data wystaw ienia"),
            new Qualifier("Data faktury"),
            new Qualifier("Data dostawy"),
            new Qualifier("Data i miejsce wystawienia"),
            new Qualifier("Wystawiona w dniu"),
            new Qualifier("Wystawiono"),
            new Qualifier("Rachunek z dnia"),
            new Qualifier("Dostawa z dnia"),
            new Qualifier("Invoice Date In UTC"),
            new Qualifier("Invoice date"),
            new Qualifier("Date", -5),
            new Qualifier("Billed On"),

            new Qualifier("Rechnungsdatum"),
            new Qualifier("Data di emissione"),
            new Qualifier("Data fattura"),
            new Qualifier("Date de la facture")
        };

        private static readonly Qualifier[] eventDateQualifiers = new[]
        {
            new Qualifier("Data dostawy/wykonania usługi: / Date of shipment/delivery of service"),
            new Qualifier("Data sprzedaży"),
            new Qualifier("Data sprzedaży */ *wykonania usługi"),
            new Qualifier("Data dostawy */ *wykonania usługi"),
            new Qualifier("Data dostawy */ *wyk. usługi"),
            new Qualifier("Data dostawy"),
            new Qualifier("Data dostawy lub świadczenia"),
            new Qualifier("Data dostawy lub wykonania usługi"),
            new Qualifier("Data zakończenia dostawy lub wykonania usługi"),
            new Qualifier("Data zakończenia dostaw */ *wykonania usług"),
            new Qualifier("Data zakończenia dostawy */ *wykonania usługi"),
            new Qualifier("Data zakończenia dostawy */ *usługi"),
            new Qualifier("Data wykonania usługi"),
            new Qualifier("wykonania usługi"),
            new Qualifier("Data zak. dost."),

            new Qualifier("Data di vendita"),
        };

        /// <summary>
        /// Keys for the payment due date, whose result Parse resolves to TERMIN_P. The bare
        /// "Termin" is also the start of the longer keys above it.
        /// </summary>
        private static readonly string[] paymentDateQualifiers = new[]
        {
            "Termin płatności: / Payment deadline",
            "w terminie",
            "Termin płatności",
            "Termin zapłaty",
            "Należność płatna do",
            "W terminie do dnia",
            "Zapłać do",
            "Termin",
            "Due On",
            "Payment deadline"
        };

        /// <summary>
        /// Keys before an amount already paid. Parse resolves the best match and, when it is not
        /// empty, stores it as WARTOSC_Z after ParseDecimal.
        /// </summary>
        private static readonly string[] paidValueQualifiers = new[]
        {
            "Zapłacono",
            "Zapłacono przelewem",
            "Zapłacono gotówka",
            "Zapłacono kartą",
            "Wpłacono"
        };

        /// <summary>
        /// Captions of the payment method; the value after them is read with
        /// paymentFormValuesQualifiers.
        /// </summary>
        private static readonly string[] paymentFormQualifiers = new[]
        {
            "Sposób płatności: / Payment method",
            "Sposób płatności",
            "Forma płatności",
            "Metoda płatności",
            "Typ płatności",
            "Sposób zapłaty",
            "Forma zapłaty",
            "Metoda zapłaty",
            "Typ zapłaty",
            "Payment method"
        };

        /// <summary>
        /// Two fixed multi-word phrases, each a capture group, come before the generic
        /// word-and-slash run, so each can match as a whole phrase.
        /// </summary>
        private static readonly string[] paymentFormValuesQualifiers = new[]
        {
            "(za pobraniem)",
            "(płatność online)",
            "([\\w/]+)"
        };

        /// <summary>
        /// Tax number shapes. Polish numbers may carry a PL prefix and may be grouped 3-3-2-2 or
        /// 3-2-2-3 with dashes or spaces, or written as ten plain digits starting with a non-zero
        /// digit. Then come prefixed forms for DE, ES, IE, NL and LU. The prefixed forms allow
        /// whitespace, including a line break, after the country code.
        /// </summary>
        private static readonly string[] nipPatterns = new[]
        {
            @"(PL[\t\n\r ]*\d\d\d[- ]\d\d\d[- ]\d\d[- ]\d\d)\b",
            @"(PL[\t\n\r ]*\d\d\d[- ]\d\d[- ]\d\d[- ]\d\d\d)\b",
            @"(PL[\t\n\r ]*\d\d\d\d\d\d\d\d\d\d)\b",
            @"\b([1-9]\d\d[- ]\d\d\d[- ]\d\d[- ]\d\d)\b",
            @"\b([1-9]\d\d[- ]\d\d[- ]\d\d[- ]\d\d\d)\b",
            @"\b([1-9]\d\d\d\d\d\d\d\d\d)\b",
            @"(DE[\t\n\r ]*\d\d\d ?\d\d\d ?\d\d\d)",
            @"(ES[\t\n\r ]*[A-Z|\d]\d\d\d\d\d\d\d[A-Z|\d])",
            @"(IE[\t\n\r ]*\d\d\d\d\d\d\d[A-Z|\d?])",
            @"(NL[\t\n\r ]*\d\d\d\d\d\d\d\d\dB\d\d)",
            @"(LU[\t\n\r ]*\d\d\d\d\d\d\d\d)",
        };

        /// <summary>
        /// Captions before a tax number, in Polish, English, Italian, German and French.
        /// </summary>
        private static readonly string[] nipQualifiers = new[]
        {
            "NIP: / TAX NUMBER:",
            "NIP",
            "Nr VAT",
            "TIN",
            "N.I.P",
            "Partia IVA",
            "P.IVA",
            "Numer VAT",
            "VAT Reg. No",
            "UStID des Verkaeufers",
            "UStID des Anbieters",
            "Numero di Partita IVA venditore",
            "Numero di Partita IVA fornitore",
            "Numéro de TVA intracommunautaire",
            "Numéro de TVA intracommunautaire"
        };

        /// <summary>
        /// Eleven digits with a non-zero first digit. The trailing \b keeps a ten-digit NIP from
        /// matching, since the run must end right after the eleventh digit.
        /// </summary>
        private static readonly string[] peselPatterns = new[]
        {
            @"\b([1-9]\d\d\d\d\d\d\d\d\d\d)\b"
        };

        private static readonly string[] peselQualifiers = new[]
        {
            "PESEL"
        };

        /// <summary>
        /// Captions that open a buyer block. FindRectangle locates them for IsBuyInvoice and for
        /// the customer block read by ResolveCustomer.
        /// </summary>
        private static readonly string[] buyerQualifiers = new[]
        {
            "Nabywca: / Buyer",
            "nabywca",
            "nabywca/płatnik",
            "odbiorca",
            "adres fakturowania",
            "Wystawiono na",
            "Klient umowny",
            "Faktura dla",
            "NaABYWCA",
            "Name des Verkaeufers",
            "Nome venditore",
            "Nom du vendeur",
        };


        /// <summary>
        /// Captions that open a seller block. IsBuyInvoice joins them with sellerRrQualifiers to
        /// find the seller caption.
        /// </summary>
        private static readonly string[] sellerQualifiers = new[]
        {
            "Sprzedawca: / Seller",
            "rsprzedawca",
            "sprzedawca",
            "sprzedawca/podatnik",
            "sprzedający",
            "podatnik",
            "Name des Anbieters",
            "Nome fornitore",
            "Nom du fournisseur",
        };

        /// <summary>
        /// Seller captions whose located presence makes Parse set OZN_VAT to VAT_RR. The block
        /// under such a caption is then read as the customer.
        /// </summary>
        private static readonly string[] sellerRrQualifiers = new[]
        {
            "sprzedawca rolnik ryczałtowy",
            "sprzedawca - rolnik ryczałtowy"
        };

        /// <summary>
        /// Nine digits with no boundary anchors, so the pattern also matches inside longer digit
        /// runs. Parse keeps only the findings located by the BDO key.
        /// </summary>
        private static readonly string[] bdoPatterns = new[]
        {
            @"(\d\d\d\d\d\d\d\d\d)"
        };

        private static readonly string[] bdoQualifiers = new[]
        {
            "BDO"
        };

        /// <summary>
        /// An empty key passed with -75, used only when no number key yields a candidate. Parse
        /// then also requires a word of ten or more characters.
        /// </summary>
        private static readonly Qualifier[] noQualifiers = new Qualifier[]
        {
            new Qualifier("", -75)
        };

        /// <summary>
        /// Keys before the document number. Corrections and numbered invoice captions come first;
        /// advance invoices pass -5 and "Numer rachunku" -10. English, Italian, German and French
        /// captions follow, then the generic Numer, Number and Nr at -10, and near-spellings at
        /// -50. Two keys are anchored with "^".
        /// </summary>
        private static readonly Qualifier[] numberQualifiers = new[]
        {
            new Qualifier("Faktura korygująca nr"),
            new Qualifier("Faktura korygujaca nr"),

            new Qualifier("Faktura korygująca"),
            new Qualifier("Faktura korygujaca"),

            new Qualifier("Nr faktury"),
            new Qualifier("Nr faktury VAT"),
            new Qualifier("^nr / no."),
            new Qualifier("Numer faktury"),
            new Qualifier("Numer faktury VAT"),
            new Qualifier("Faktura VAT numer"),
            new Qualifier("Faktura VAT nr"),
            new Qualifier("Faktura VAT sprzedaży"),
            new Qualifier("Faktura VAT sprzedazy"),
            new Qualifier("Faktura VAT"),
            new Qualifier("Faktura numer"),
            new Qualifier("Faktura kopia nr"),
            new Qualifier("Faktura kopia"),
            new Qualifier("Faktura oryginał nr"),
            new Qualifier("Faktura oryginal nr"),
            new Qualifier("Faktura oryginał"),
            new Qualifier("Faktura oryginal"),
            new Qualifier("Faktura nr"),
            new Qualifier("Faktura mr"),
            new Qualifier("^Nr"),
            new Qualifier("Faktura"),
            new Qualifier("Faktura VAT zaliczkowa cząstkowa", -5),
            new Qualifier("Faktura VAT zaliczkowa", -5),
            new Qualifier("Faktura zaliczkowa cząstkowa", -5),
            new Qualifier("Faktura zaliczkowa", -5),
            new Qualifier("Numer rachunku", -10),
            new Qualifier("Nr referencyjny operacji"),
            new Qualifier("Nr referencyjny"),

            new Qualifier("Invoice No.?"),
            new Qualifier("Invoice Number?"),
            new Qualifier("Invoice #"),
            new Qualifier("Invoice Receipt"),
            new Qualifier("Invoice Receipt Number"),
            new Qualifier("Invoice Receipt No."),

            new Qualifier("Fattura numero"),
            new Qualifier("Numero fattura"),

            new Qualifier("Rechnungsnr"),

            new Qualifier("Facture n°"),

            new Qualifier("Numer", -10),
            new Qualifier("Number", -10),
            new Qualifier("Nr", -10),

            new Qualifier("nuner", -50),
            new Qualifier("uuner", -50),
            new Qualifier("uumer", -50),

            new Qualifier("n ner", -50),
            new Qualifier("n mer", -50),
        };

        /// <summary>
        /// The advance-invoice keys on their own. Parse compares the number they yield with
        /// NUMER_DOK and, when the two are equal, sets KSIEGA to "0".
        /// </summary>
        private static readonly Qualifier[] advanceNumberQualifiers = new[]
        {
            new Qualifier("Faktura VAT zaliczkowa cząstkowa"),
            new Qualifier("Faktura VAT zaliczkowa"),
            new Qualifier("Faktura zaliczkowa cząstkowa"),
            new Qualifier("Faktura zaliczkowa")
        };

        /// <summary>
        /// Number shapes tried in order: series prefixes FVS, FS, FV and F, then any one-to-three
        /// capital prefix, the K?F. forms, and finally any word run. The optional tail admits one
        /// more slash-separated part with up to two spaces or tabs on each side of the slash, so
        /// "FV 123 / 45" is caught as well as "FV 123/45".
        /// </summary>
        private static readonly string[] numberValueQualifier = new[]
        {
            @"(FVS [\w/-]+([\t ]{0,2}/[\t ]{0,2}[\w/-]+)?)",
            @"(FVS/[\w/-]+([\t ]{0,2}/[\t ]{0,2}[\w/-]+)?)",
            @"(FVS [\w/-]+)",
            @"(FVS/[\w/-]+)",
            @"(FS [\w/-]+([\t ]{0,2}/[\t ]{0,2}[\w/-]+)?)",
            @"(FS/[\w/-]+([\t ]{0,2}/[\t ]{0,2}[\w/-]+)?)",
            @"(FS [\w/-]+)",
            @"(FS/[\w/-]+)",
            @"(FV [\w/-]+([\t ]{0,2}/[\t ]{0,2}[\w/-]+)?)",
            @"(FV/[\w/-]+([\t ]{0,2}/[\t ]{0,2}[\w/-]+)?)",
            @"(FV [\w/-]+)",
            @"(FV/[\w/-]+)",
            @"(F [\w/-]+)",
            @"([A-Z]{1,3} [\w/-]+)",
            @"(K?F. [\w/-]+([\t ]{0,2}/[\t ]{0,2}[\w/-]+)?)",
            @"(K?F. [\w/-]+)",
            @"([\w/-]+([\t ]{0,2}/[\t ]{0,2}[\w/-]+)?)",
            @"([\w/-]+)",
        };

        /// <summary>
        /// Takes companyNip as the company's own tax id and returns the entry filled from
        /// ocrResult. The order of steps matters because later steps read keys written earlier. The
        /// flags come first, then tax ids, company, number, dates, payment, direction and
        /// counterparty, transaction type, and amounts. For example, number candidates are checked
        /// against NIP, dates against NUMER_DOK, and the amount fallbacks against SPRZEDAZ,
        /// TYP_FAKT and DATA.
        /// </summary>
        public Generic.Model.LedgerEntry Parse(OcrResult ocrResult, string companyNip)
        {
            // Set by a reverse-charge phrase; only the last amount fallback reads it.
            var isReverseCharged = false;

            companyNip = companyNip.NormalizeNip();
            // Only Text is cleaned here. Pipes and dashes are removed and underscores become
            // spaces; then the run-together marker is rewritten with underscores, which survive
            // because the underscore replacement has already run.
            ocrResult.Text = ocrResult.Text
                .Replace("|", "")
                .Replace("—", "")
                .Replace("_", " ")
                .Replace("UBEREATSPOLAND", "UBER_EATS_POLAND");


            // Both texts get the same treatment of repeated dots.
            ocrResult.Text = ocrResult.Text.RemoveRepeatedCharacter('.', 4);
            ocrResult.PdfText = ocrResult.PdfText.RemoveRepeatedCharacter('.', 4);

            // Counts down from 2000 to 1 on both texts. Where the words for a larger number
            // contain the words for a smaller one, the larger is therefore replaced first.
            for (var i = 2000; i > 0; i--)
            {
                ocrResult.PdfText = Generic.Extensions.ReplaceIgnoreCase(ocrResult.PdfText, Numbers.NumberInWords(i), $"{i}");
                ocrResult.Text = Generic.Extensions.ReplaceIgnoreCase(ocrResult.Text, Numbers.NumberInWords(i), $"{i}");
            }
            // Amounts written like "123 PLN 45/100" or "123, 45/100" become "123.45". Only a
            // result of exactly two groups is used. The replacement is rebuilt as a regex so the
            // same spacing variants are caught, and the cents are padded, so "5/100" gives ".05".
            var numbersInWords = ocrResult.FindGroups(new[] {$@"(\d+) +(?:PLN)?,? +(\d+)\/100"});
            if (numbersInWords.Count == 2)
            {
                ocrResult.PdfText = Generic.Extensions.ReplaceIgnoreCase(ocrResult.PdfText, numbersInWords[0] + @" +(?:PLN)?,? +" + numbersInWords[1] + @"\/100", $"{numbersInWords[0]}.{int.Parse(numbersInWords[1]):00}");
                ocrResult.Text = Generic.Extensions.ReplaceIgnoreCase(ocrResult.Text, numbersInWords[0] + @" +(?:PLN)?,? +" + numbersInWords[1] + @"\/100", $"{numbersInWords[0]}.{int.Parse(numbersInWords[1]):00}");
            }

            var ledgerEntry = new Generic.Model.LedgerEntry();
            var findingResolver = new FindingResolver(ledgerEntry);

            // FP becomes "1" and the phrase is removed from Text, so its "Faktura VAT" head cannot
            // later act as a number key there.
            if (ocrResult.ContainsIgnoreCase("Faktura VAT do paragonu"))
            {
                findingResolver.Resolve("FP", "1");
                ocrResult.Text = Regex.Replace(ocrResult.Text, "Faktura VAT do paragonu", "", RegexOptions.IgnoreCase);
            }

            // Each of the thirteen GTU markers, written with an underscore or a hyphen and a
            // two-digit index, sets its own key to "1". For example, i = 3 looks for GTU_03 and
            // GTU-03.
            for (var i = 1; i <= 13; i++)
            {
                if (ocrResult.ContainsIgnoreCase($"GTU_{i:D2}") || ocrResult.ContainsIgnoreCase($"GTU-{i:D2}"))
                {
                    findingResolver.Resolve($"GTU_{i:D2}", "1");
                }
            }

            // A reverse-charge phrase sets TYP_FAKT to "6". The split-payment check below and the
            // company's TransactionType may resolve TYP_FAKT again afterwards.
            if (ocrResult.ContainsIgnoreCase("Reverse charge") || ocrResult.ContainsIgnoreCase("Reverse change") || ocrResult.ContainsIgnoreCase("Odwrotne obciążenie"))
            {
                isReverseCharged = true;
                findingResolver.Resolve("TYP_FAKT", "6");
            }

            // Split payment sets MPP to "1" and TYP_FAKT to "20". If a reverse-charge phrase is
            // also present, this step runs after it.
            if (ocrResult.ContainsIgnoreCase("Mechanizm Podzielonej Płatności") || ocrResult.ContainsIgnoreCase("Mechanizm Podzielnej Płatności"))
            {
                findingResolver.Resolve("MPP", "1");
                findingResolver.Resolve("TYP_FAKT", "20");
            }

            // Every amount-looking value with its count. ParseDecimal returns 0 for unparsable
            // text, so dropping zeros also drops failed parses. The fallbacks near the end read
            // this list, and the last one treats its first entry as the leading candidate.
            var amountFrequencies = ocrResult.FindValuesFrequency(currencyValueQualifiers)
                .Select(o => new Frequency<decimal> {Key = ParseDecimal(o.Key), Count = o.Count})
                .Where(o => o.Key != 0).ToList();

            // Only BDO values found next to the BDO key are kept, because the nine-digit shape
            // alone also matches inside other numbers.
            var bdo = ocrResult.FindValueByKey(bdoQualifiers, bdoPatterns).Where(o => o.Method == FindMethod.ByKey).ToList();
            // PESEL candidates come from the key and from anywhere in the text. IsBuyInvoice uses
            // them only for VAT_RR documents.
            var pesel = ocrResult.FindValueByKey(peselQualifiers, peselPatterns).ToList();
            pesel.AddRange(ocrResult.FindValues(peselPatterns));

            // NIP candidates are found after keys first, then anywhere. normalizedNip keeps the
            // company's own number for IsBuyInvoice, while nip drops it so the resolved NIP is the
            // counterparty's.
            var nip = ocrResult.FindValueByKey(nipQualifiers, nipPatterns).ToList();
            nip.AddRange(ocrResult.FindValues(nipPatterns));

            var normalizedNip = nip.Select(o => o.NormalizeNip()).ToList();

            // NOTATKI records that the company's own NIP was found nowhere on the document.
            if (!normalizedNip.Any(o => companyNip.IsSameNip(o.Word)))
            {
                findingResolver.Resolve("NOTATKI", "Brak NIP");
            }

            nip = normalizedNip.Where(o => !companyNip.IsSameNip(o.Word)).ToList();

            findingResolver.Resolve("NIP", nip);

            // Because && binds tighter than ||, an entry matches either on a non-empty Bdo equal
            // to the first keyed BDO, or on a Nip equal to the NIP just resolved. The first entry
            // in list order wins.
            var company = wellKnownCompanies.FirstOrDefault(o => !string.IsNullOrEmpty(o.Bdo) && (o.Bdo == bdo.FirstOrDefault()?.Word) || o.Nip.IsSameNip(ledgerEntry["NIP"] as string));

            // Number candidates must pass CanBeInvoiceNumber against the entry, which already
            // holds NIP. With no keyed candidate, the keyless search is tried instead.
            var numbers = ocrResult.FindValueByKey(numberQualifiers, numberValueQualifier).Where(o => o.CanBeInvoiceNumber(ledgerEntry)).ToList();
            if (!numbers.Any())
            {
                numbers = ocrResult.FindValueByKey(noQualifiers, numberValueQualifier).Where(o => o.Word.Length >= 10).Where(o => o.CanBeInvoiceNumber(ledgerEntry)).ToList();
            }

            // Advance-invoice numbers are kept apart for the KSIEGA check further down.
            var advanceNumbers = ocrResult.FindValueByKey(advanceNumberQualifiers, numberValueQualifier).Where(o => o.CanBeInvoiceNumber(ledgerEntry)).ToList();

            // A number candidate equal to the company's own NIP is dropped.
            numbers = numbers.Where(o => !companyNip.IsSameNip(o.Word)).ToList();

            // Each candidate loses 25 points per character of difference from the company's fixed
            // length. For example, length 16 against a 13-character word costs 75.
            if (company != null && company.DocumentNumberLength.HasValue)
            {
                var len = company.DocumentNumberLength.Value;
                foreach (var number in numbers)
                {
                    number.Score -= 25 * Math.Abs(len - number.Word.Length);
                }
            }

            findingResolver.Resolve("NUMER_DOK", numbers);

            // Dates are gathered three ways: anywhere by shape, after issue-date keys, and after
            // event-date keys.
            var datesWithValueQualifier = ocrResult.FindDates(dateValueQualifiers);
            var datesByDateQualifiers = ocrResult.FindDateByKey(dateQualifiers, dateValueQualifiers);
            var datesByEventDateQualifiers = ocrResult.FindDateByKey(eventDateQualifiers, dateValueQualifiers);

            // A date whose text equals the resolved document number loses 25 points. The same
            // penalty is applied to each of the three lists, so a number written like a date is
            // not also taken as the date.
            foreach (var findDate in datesWithValueQualifier)
            {
                if (findDate.Word == ledgerEntry["NUMER_DOK"] as string)
                {
                    findDate.Score -= 25;
                }
            }
            foreach (var findDate in datesByDateQualifiers)
            {
                if (findDate.Word == ledgerEntry["NUMER_DOK"] as string)
                {
                    findDate.Score -= 25;
                }
            }
            foreach (var findDate in datesByEventDateQualifiers)
            {
                if (findDate.Word == ledgerEntry["NUMER_DOK"] as string)
                {
                    findDate.Score -= 25;
                }
            }

            // Due dates, paid amounts and payment forms are each read after their keys.
            var paidDates = ocrResult.FindDateByKey(paymentDateQualifiers, dateValueQualifiers);
            var paidValues = ocrResult.FindValueByKey(paidValueQualifiers, currencyValueQualifiers);
            var paymentForms = ocrResult.FindValueByKey(paymentFormQualifiers, paymentFormValuesQualifiers);

            // Only the first phrase found in this chain adds a form, and it is inserted ahead of
            // the keyed findings. "przelew" is checked before the cash phrases, so a text
            // containing both is taken as a transfer.
            if (ocrResult.ContainsIgnoreCase(@"Zapłacono przelewem"))
            {
                paymentForms.Insert(0, new Finding("przelew", FindMethod.ByText));
            }
            else if (ocrResult.ContainsIgnoreCase(@"przelew"))
            {
                paymentForms.Insert(0, new Finding("przelew", FindMethod.ByText));
            }
            else if (ocrResult.ContainsIgnoreCase(@"gotówka"))
            {
                paymentForms.Insert(0, new Finding("gotówka", FindMethod.ByText));
            }
            else if (ocrResult.ContainsIgnoreCase(@"gotówką"))
            {
                paymentForms.Insert(0, new Finding("gotówka", FindMethod.ByText));
            }
            else if (ocrResult.ContainsIgnoreCase(@"Zapłacono gotówką"))
            {
                paymentForms.Insert(0, new Finding("gotówka", FindMethod.ByText));
            }

            // DATA prefers issue-date keys, then event-date keys, then bare dates; DATA_ZDAR swaps
            // the first two sources. Both read the same scored lists, so the NUMER_DOK penalty
            // affects both.
            findingResolver.Resolve("DATA", datesByDateQualifiers, datesByEventDateQualifiers, datesWithValueQualifier);
            findingResolver.Resolve("DATA_ZDAR", datesByEventDateQualifiers, datesByDateQualifiers, datesWithValueQualifier);
            findingResolver.Resolve("TERMIN_P", paidDates);

            // With no BDO or NIP match, the first entry whose Recognizer text occurs supplies the
            // short name and sets SPRZEDAZ to 0. It also supplies NIP, as an empty string when the
            // entry has none, and NIP_KOD when set.
            if (company == null)
            {
                company = wellKnownCompanies.Where(o => !string.IsNullOrEmpty(o.Recognizer)).FirstOrDefault(o => ocrResult.ContainsIgnoreCase(o.Recognizer));
                if (company != null)
                {
                    findingResolver.Resolve("NAZWA_SKR", company.Name);
                    findingResolver.Resolve("SPRZEDAZ", 0);
                    findingResolver.Resolve("NIP", company.Nip ?? "");
                    if (!String.IsNullOrEmpty(company.NipCode))
                    {
                        findingResolver.Resolve("NIP_KOD", company.NipCode);
                    }
                }
            }

            // A matched company's own Nip is resolved over the NIP read from the text, together
            // with its NipCode when set.
            if (company != null && company.Nip != ledgerEntry["NIP"] as string)
            {
                findingResolver.Resolve("NIP", company.Nip);
                if (!String.IsNullOrEmpty(company.NipCode))
                {
                    findingResolver.Resolve("NIP_KOD", company.NipCode);
                }
            }

            // A company-specific pattern replaces every number candidate with its own groups, and
            // NUMER_DOK is resolved again. This happens after the date penalty, which compared
            // dates with the earlier number.
            if (!string.IsNullOrEmpty(company?.NumberQualifier))
            {
                numbers = ocrResult.FindGroups(new[] {company.NumberQualifier})
                    .Select(o => new Finding(o, FindMethod.ByPattern))
                    .ToList();
                findingResolver.Resolve("NUMER_DOK", numbers);
            }

            // A located caption from sellerRrQualifiers writes OZN_VAT directly on the entry, not
            // through the resolver.
            var sellerRr = ocrResult.FindRectangle(sellerRrQualifiers);
            if (sellerRr != null && sellerRr.Location != null)
            {
                ledgerEntry["OZN_VAT"] = "VAT_RR";
            }

            // The buyer caption is kept for ResolveCustomer below.
            var buyer = ocrResult.FindRectangle(buyerQualifiers);

            // Runs after NIP, company and OZN_VAT are settled, because IsBuyInvoice reads all
            // three to decide SPRZEDAZ.
            IsBuyInvoice(ocrResult, companyNip, ledgerEntry, findingResolver, normalizedNip, pesel);

            // The customer block is read under the VAT_RR seller caption. Otherwise, for a sale
            // with no counterparty NIP, it is read under the buyer caption. The null test on
            // SPRZEDAZ comes first because casting a null object to int throws.
            if (ledgerEntry["OZN_VAT"] as string == "VAT_RR")
            {
                ResolveCustomer(sellerRr, findingResolver);
            }
            else if (ledgerEntry["SPRZEDAZ"] != null && (int) ledgerEntry["SPRZEDAZ"] == 1 && string.IsNullOrEmpty(ledgerEntry["NIP"] as string))
            {
                ResolveCustomer(buyer, findingResolver);
            }

            if (ocrResult.ContainsIgnoreCase("odwrotne obciążenie") && ledgerEntry["SPRZEDAZ"] != null && (int) ledgerEntry["SPRZEDAZ"] == 0)
            {
                var nip_kod = ledgerEntry["NIP_KOD"] as string;
                if (!string.IsNullOrEmpty(nip_kod) && nip_kod != "PL")
                {
                    isReverseCharged = true;
                    findingResolver.Resolve("TYP_FAKT", "6");
                }
            }

            // The company's TransactionType is resolved after every phrase-based TYP_FAKT value.
            if (company != null && company.TransactionType.HasValue)
            {
                findingResolver.Resolve("TYP_FAKT", company.TransactionType.Value.ToString());
            }

            // When the chosen number is also the best advance-invoice number, KSIEGA becomes "0".
            if (!String.IsNullOrEmpty(ledgerEntry["NUMER_DOK"] as string) && ledgerEntry["NUMER_DOK"] as string == findingResolver.Resolve(advanceNumbers))
            {
                findingResolver.Resolve("KSIEGA", "0");
            }

            findingResolver.Resolve("FORMA_P", paymentForms);

            // Running total that is finally resolved as BRUTTO. The per-rate step adds net plus
            // VAT for taxed rates, and net alone for zero, exempt and np rows. Each later fallback
            // runs only while this is still 0m.
            var totalNetto = 0m;

            // Prefixes put before a price row, with {rateString} filled per rate. "^" accepts a
            // row at line start, and the "w *tym" and "w *iym" forms allow spaces between the two
            // words.
            var ratePatterns = new List<string>
            {
                @"W tym według {rateString} *% stawki VAT",
                @"stawka {rateString} *%",
                @"VAT {rateString} *%",
                @"VAT {rateString}[\.,]0 *%",
                @"VAT {rateString}[\.,]00 *%",
                @"\b{rateString} *% VAT",
                @"^Rozliczenie VAT",
                @"w *tym",
                @"w *iym",
                @"Kwota {rateString} *%",
                @"^{rateString} *%",
                @"^{rateString} +",
                @"^{rateString}[\.,]0 *%?",
                @"^{rateString}[\.,]00 *%?",
                @"^ {rateString} +",
                @"^ {rateString}[\.,]0 *%?",
                @"^ {rateString}[\.,]00 *%?",
                @"^"
            };

            // Row shapes of net, VAT and gross amounts, with or without a rate or currency word.
            // In a $@ string, doubled braces leave literal {currency}, {currencySymbol} and
            // {rateString} placeholders, which are replaced later by plain string substitution.
            var pricePatterns = new List<string>
            {
                $@"({{currency}}) {{rateString}} *%? ({{currency}}) ({{currency}})",
                $@"({{currency}}) {{currencySymbol}} {{rateString}} *%? ({{currency}}) {{currencySymbol}}? ({{currency}}) {{currencySymbol}}?",
                $@"({{currency}}) ({{currency}}) ({{currency}})",
                $@"({{currency}}) {{currencySymbol}} ({{currency}}) {{currencySymbol}}? ({{currency}}) {{currencySymbol}}?",
                $@"{{rateString}} *%? ({{currency}}) ({{currency}}) ({{currency}})",
                $@"{{currencySymbol}}? {{rateString}} *%? ({{currency}}) ({{currency}}) ({{currency}})",
                $@"{{currencySymbol}} ({{currency}}) {{currencySymbol}} ({{currency}}) {{currencySymbol}} ({{currency}})"
            };

            // Rates are tried in this order. -2 stands for rows marked "zw" and -1 for rows marked
            // "np"; both count as 0% when amounts are checked.
            foreach (var rate in new List<int> {23, 8, 7, 5, -2, -1, 0})
            {
                var rateString = rate.ToString();
                var pricePatternsAdjusted = pricePatterns.Clone();
                var ratePatternsAdjusted = ratePatterns.Clone();

                // The zw and np rows carry no percent sign, so " *%?" is removed from every price
                // pattern. Two extra row shapes are added: the mark twice between two amounts, or
                // the mark and a dash. Exempt rows also get their own caption prefix, put first.
                switch (rate)
                {
                    case -2:
                        rateString = @"zw[.,]?";
                        pricePatternsAdjusted.Add($@"({{currency}}) {{rateString}} {{rateString}} ({{currency}})");
                        pricePatternsAdjusted.Add($@"({{currency}}) {{rateString}} - ({{currency}})");
                        pricePatternsAdjusted = pricePatternsAdjusted.Select(o => o.Replace(" *%?", "")).ToList();
                        ratePatternsAdjusted.Insert(0, @"Wartość zwolniona z podatku VAT.?");
                        break;
                    case -1:
                        rateString = @"np[.,]?";
                        pricePatternsAdjusted.Add($@"({{currency}}) {{rateString}} {{rateString}} ({{currency}})");
                        pricePatternsAdjusted.Add($@"({{currency}}) {{rateString}} - ({{currency}})");
                        pricePatternsAdjusted = pricePatternsAdjusted.Select(o => o.Replace(" *%?", "")).ToList();
                        break;
                    default:
                        rateString = $@"{rate}";
                        break;
                }

                // Combined patterns are kept only if they mention the rate or the exemption
                // caption, then the placeholders are filled. For example, at rate 8, "VAT
                // {rateString} *%" becomes "VAT 8 *%".
                var pricePatternsCandidate = Extensions.BuildPatterns(ratePatternsAdjusted, pricePatternsAdjusted)
                    .Where(o => o.Contains("{rateString}") || o.Contains(@"zwolniona")).Select(o => o.Replace(@"{currencySymbol}", currencySymbol)).Select(o => o.Replace(@"{currency}", currency))
                    .Select(o => o.Replace(@"{rateString}", rateString))
                    .ToList();

                var groups = ocrResult.FindGroups(pricePatternsCandidate);

                if (groups.Any())
                {
                    var netto = 0m;
                    var vat = 0m;
                    var brutto = 0m;

                    // Zero or one group leaves all three amounts at zero. Two groups are net and
                    // gross, with VAT derived below. Three or more use the last triple.
                    switch (groups.Count)
                    {
                        case 0:
                        case 1:
                            break;
                        case 2:
                            // For example, "100,00" and "123,00" at 23%: VAT starts at 0 and the
                            // sum check fails. derivedNetto is 100.00, which equals net, so VAT
                            // becomes 23.00.
                            netto = OcrParser.ParseDecimal(groups[0]);
                            vat = 0m;
                            brutto = ParseDecimal(groups[1]);
                            break;
                        default:
                            netto = OcrParser.ParseDecimal(groups[groups.Count - 3]);
                            vat = OcrParser.ParseDecimal(groups[groups.Count - 2]);
                            brutto = ParseDecimal(groups[groups.Count - 1]);

                            // For a count that is a multiple of three, each earlier triple
                            // replaces the last one only when all three amounts are strictly
                            // larger.
                            if (groups.Count % 3 == 0)
                            {
                                // For example, with six groups only the first triple (i = 0) is
                                // compared with the last one.
                                for (var i = 0; i < (groups.Count / 3 - 1); i++)
                                {
                                    var tripleNetto = OcrParser.ParseDecimal(groups[i * 3]);
                                    var tripleVat = OcrParser.ParseDecimal(groups[i * 3 + 1]);
                                    var tripleBrutto = ParseDecimal(groups[i * 3 + 2]);
                                    if (tripleNetto > netto && tripleVat > vat && tripleBrutto > brutto)
                                    {
                                        netto = tripleNetto;
                                        vat = tripleVat;
                                        brutto = tripleBrutto;
                                    }
                                }
                            }

                            break;
                    }

                    // A row read as net, gross, VAT is detected when net plus gross equals the
                    // middle value, and the last two are swapped. For example, 100, 123, 23: 100 +
                    // 23 = 123, so VAT becomes 23 and gross 123.
                    if (netto + brutto == vat)
                    {
                        var previousBrutto = brutto;
                        brutto = vat;
                        vat = previousBrutto;
                    }

                    // The zw and np markers map to a 0% rate.
                    var vatRate = Math.Round(rate / 100m, 2);
                    if (vatRate < 0)
                    {
                        vatRate = 0m;
                    }

                    // When net + VAT differs from gross by more than a grosz, gross is taken as
                    // correct and net is re-derived from it. For example, 123.00 / 1.23 = 100.00
                    // and VAT = 23.00. The existing VAT or net figure is kept if one of them
                    // matches the derived values. If neither matches, the rate is dropped and the
                    // next rate is tried.
                    if (Math.Abs(netto + vat - brutto) > 0.01m)
                    {
                        var derivedNetto = Math.Round(brutto / (1.0m + vatRate), 2);
                        var derivedVat = brutto - derivedNetto;

                        if (derivedVat == vat)
                        {
                            netto = derivedNetto;
                        }
                        else if (derivedNetto == netto)
                        {
                            vat = derivedVat;
                        }
                        else
                        {
                            netto = 0;
                            vat = 0;
                            brutto = 0;
                            continue;
                        }
                    }

                    // Each rate writes its own keys: 23 to NETTO22/VAT22, 8 to NETTO07/VAT07, 5 to
                    // NETTO12/VAT12, 0 to NETTO0, zw to NETTOZWOL and np to NETTO_NP.
                    switch (rate)
                    {
                        case -2:
                            findingResolver.Resolve($"NETTOZWOL", netto);
                            totalNetto += netto;
                            break;
                        case -1:
                            findingResolver.Resolve($"NETTO_NP", netto);
                            totalNetto += netto;
                            break;
                        case 0:
                            findingResolver.Resolve($"NETTO0", netto);
                            totalNetto += netto;
                            break;
                        case 5:
                            findingResolver.Resolve($"NETTO12", netto);
                            findingResolver.Resolve($"VAT12", vat);
                            totalNetto += netto + vat;
                            break;
                        case 8:
                            findingResolver.Resolve($"NETTO07", netto);
                            findingResolver.Resolve($"VAT07", vat);
                            totalNetto += netto + vat;
                            break;
                        case 23:
                            findingResolver.Resolve($"NETTO22", netto);
                            findingResolver.Resolve($"VAT22", vat);
                            totalNetto += netto + vat;
                            break;
                    }
                }
            }

            // Keys before a document total, most specific first. "^" accepts an amount row at line
            // start.
            var totalsQualifiers = new string[]
            {
                "Razem brutto",
                "Brutto łącznie",
                @"Razem (?:PLN|zł|zl|EUR)",
                "Razem",
                "Do zapłaty",
                "Suma",
                "Opłata za bieżący okres",
                "Total",
                "TOTAL",
                "Gesamt",
                "GESAMT",
                "Totali",
                "TOTALI",
                "Wartość brutto",
                "^",
                // Last resort
                "Razem netto",
                @"Razem netto (?:PLN|zł|zl|EUR)",
                "Wartość netto",
            };

            // A dollar-prefixed amount after a totals key sets WALUTA to USD before the
            // symbol-based search below.
            var usCurrencyQualifier = new string[] {@"\$(-?[0-9][0-9 ]*[\.,][0-9]{2}-?)"};
            if (ocrResult.FindValueByKey(totalsQualifiers, usCurrencyQualifier).Any())
            {
                findingResolver.Resolve("WALUTA", "USD");
            }


            // Currency candidates come from a Waluta or Currency key and from every amount that
            // carries a sign, each mapped to a code by ParseCurrencySymbol.
            var currencyQualifier = new[] {"Waluta", "Currency"};
            var currencySymbolQualifier = ocrResult
                .FindValueByKey(currencyQualifier, currencySymbolValueQualifiers).ToList();
            currencySymbolQualifier.AddRange(
                ocrResult.FindValues(currencyValueWithCurrencySymbolQualifiers)
                    .Select(o => new Finding(ParseCurrencySymbol(o.Word), o.Method)).ToList());
            findingResolver.Resolve("WALUTA", currencySymbolQualifier);

            var currencyCode = ledgerEntry["WALUTA"] as string;

            // Second source: a totals key followed by three amounts. This uses the price shapes
            // that need no rate, plus an "X"-separated variant. {currencySymbol} is filled with
            // the resolved code, or patterns needing it are dropped when none is known.
            if (totalNetto == 0m)
            {
                var patterns = pricePatterns.Clone();
                patterns.Add($@"({{currency}}) X ({{currency}}) ({{currency}})");
                var pricePatternsCandidate = Extensions.BuildPatterns(totalsQualifiers, patterns)
                    .Where(o => !o.Contains("{rateString}")).Select(o => o.Replace(@"{currency}", OcrParser.currency))
                    .ToList();

                if (string.IsNullOrEmpty(currencyCode))
                {
                    pricePatternsCandidate =
                        pricePatternsCandidate.Where(o => !o.Contains(@"{currencySymbol}")).ToList();
                }
                else
                {
                    pricePatternsCandidate =
                        pricePatternsCandidate.Select(o => o.Replace(@"{currencySymbol}", currencyCode)).ToList();
                }

                // Only the first three groups are read, as net, VAT and gross.
                var groups = ocrResult.FindGroups(pricePatternsCandidate);
                if (groups.Any())
                {
                    var netto = OcrParser.ParseDecimal(groups[0]);
                    var vat = OcrParser.ParseDecimal(groups[1]);
                    var brutto = OcrParser.ParseDecimal(groups[2]);

                    // Rates are tried until net times (1 + rate) lies within a grosz of gross. For
                    // example, 100.00, 8.00, 108.00 fails at 23% (123.00) and stops at 8%. -2
                    // comes before -1 and 0 and all three map to 0%, so a net equal to its gross
                    // is booked as NETTOZWOL. Here totalNetto is assigned, not added to, and is
                    // the gross for taxed rates.
                    foreach (var rate in new List<int> {23, 8, 7, 5, -2, -1, 0})
                    {
                        var vatRate = Math.Round(rate / 100m, 2);
                        if (vatRate < 0)
                        {
                            vatRate = 0m;
                        }


                        var expectedBrutto = Math.Round(netto * (1 + vatRate), 2);
                        if (Math.Abs(expectedBrutto - brutto) <= 0.01m)
                        {
                            switch (rate)
                            {
                                case -2:
                                    findingResolver.Resolve($"NETTOZWOL", netto);
                                    totalNetto = netto;
                                    break;
                                case -1:
                                    findingResolver.Resolve($"NETTO_NP", netto);
                                    totalNetto = netto;
                                    break;
                                case 0:
                                    findingResolver.Resolve($"NETTO0", netto);
                                    totalNetto = netto;
                                    break;
                                case 5:
                                    findingResolver.Resolve($"NETTO12", netto);
                                    findingResolver.Resolve($"VAT12", vat);
                                    totalNetto = brutto;
                                    break;
                                case 8:
                                    findingResolver.Resolve($"NETTO07", netto);
                                    findingResolver.Resolve($"VAT07", vat);
                                    totalNetto = brutto;
                                    break;
                                case 23:
                                    findingResolver.Resolve($"NETTO22", netto);
                                    findingResolver.Resolve($"VAT22", vat);
                                    totalNetto = brutto;
                                    break;
                            }

                            break;
                        }
                    }
                }
            }

            if (totalNetto == 0m)
            {
                // Third source: amounts after totals keys, joined with every other found amount at
                // -75. The BRUTTO chosen is then read back as the total.
                var totals = ocrResult.FindKeyValue(totalsQualifiers, currencyValueQualifiers);
                if (totals.Any())
                {
                    totals = totals
                        .Union(amountFrequencies
                            .Select(o => o.Key)
                            .Where(o => !totals.Any(p => ParseDecimal(p.Word) == o))
                            .Select(o => new Finding(o.ToString(), FindMethod.ByPattern, -75))).ToList();

                    findingResolver.Resolve("BRUTTO", totals);

                    totalNetto = OcrParser.ParseDecimal(ledgerEntry["BRUTTO"] as string);
                }
            }

            if (totalNetto == 0m)
            {
                if (amountFrequencies.Any())
                {
                    // Fourth source: the largest amount under 1000 is taken as a 23% gross if its
                    // derived net or VAT also occurs. For example, 123.00 gives 100.00 and 23.00,
                    // and is accepted when either of those is among the amounts.
                    var candidates = amountFrequencies
                        .Where(o => o.Key < 1000)
                        .Select(o => o.Key);

                    if (candidates.Any())
                    {
                        var max = candidates.Max();

                        var nettoCandidate = Math.Round(max / 1.23m, 2);
                        var vatCandidate = max - nettoCandidate;

                        if (amountFrequencies.Any(o => o.Key == nettoCandidate) || amountFrequencies.Any(o => o.Key == vatCandidate))
                        {
                            findingResolver.Resolve($"NETTO22", nettoCandidate);
                            findingResolver.Resolve($"VAT22", vatCandidate);
                            totalNetto = nettoCandidate + vatCandidate;
                        }
                    }
                }
            }


            if (totalNetto == 0m)
            {
                if (amountFrequencies.Any())
                {
                    // Last source: the first frequency entry is used only if its count exceeds a
                    // quarter of all counts. For example, 3 of 10 passes (3 > 2.5) and 2 of 10
                    // fails.
                    var totalCount = 0;
                    foreach (var frequency in amountFrequencies)
                    {
                        totalCount += frequency.Count;
                    }

                    if (amountFrequencies.First().Count > totalCount * 0.25m)
                    {
                        totalNetto = amountFrequencies.First().Key;

                        // With TYP_FAKT "7" the amount is treated as net and 23% VAT is added on
                        // top. For example, 100.00 gives VAT 23.00 and a total of 123.00.
                        if (ledgerEntry["TYP_FAKT"] as string == "7")
                        {
                            findingResolver.Resolve("NETTO22", Math.Round(totalNetto, 2));
                            findingResolver.Resolve("VAT22", Math.Round(totalNetto * 0.23m, 2));
                            totalNetto = Math.Round(totalNetto, 2) + Math.Round(totalNetto * 0.23m, 2);
                        }
                        else if (isReverseCharged)
                        {
                            // A reverse-charged purchase, or one with unknown SPRZEDAZ, gets the
                            // same 23% added. A reverse-charged sale books the amount as NETTO_NP.
                            if (ledgerEntry["SPRZEDAZ"] == null || (int) ledgerEntry["SPRZEDAZ"] == 0)
                            {
                                findingResolver.Resolve("NETTO22", Math.Round(totalNetto, 2));
                                findingResolver.Resolve("VAT22", Math.Round(totalNetto * 0.23m, 2));
                                totalNetto = Math.Round(totalNetto, 2) + Math.Round(totalNetto * 0.23m, 2);
                            }
                            else
                            {
                                findingResolver.Resolve("NETTO_NP", totalNetto);
                            }
                        }
                        else
                        {
                            // Otherwise the amount is treated as gross and split at 8%, then at
                            // 23%. A split is accepted when its net, or for 23% its VAT, occurs
                            // among the amounts. For example, 108.00 gives a net of 100.00 at 8%.
                            var nettoCandidate = Math.Round(totalNetto / 1.08m, 2);
                            var vatCandidate = totalNetto - nettoCandidate;

                            if (amountFrequencies.Any(o => o.Key == nettoCandidate))
                            {
                                findingResolver.Resolve($"NETTO07", nettoCandidate);
                                findingResolver.Resolve($"VAT07", vatCandidate);
                            }
                            else
                            {
                                nettoCandidate = Math.Round(totalNetto / 1.23m, 2);
                                vatCandidate = totalNetto - nettoCandidate;
                                if (amountFrequencies.Any(o => o.Key == nettoCandidate))
                                {
                                    findingResolver.Resolve($"NETTO22", nettoCandidate);
                                    findingResolver.Resolve($"VAT22", vatCandidate);
                                }
                                else if (amountFrequencies.Any(o => o.Key == vatCandidate))
                                {
                                    findingResolver.Resolve($"NETTO22", totalNetto - vatCandidate);
                                    findingResolver.Resolve($"VAT22", vatCandidate);
                                }
                                else if (OcrParser.IsWellKnown(ledgerEntry["NIP"], c => c.OnlyVatInvoice))
                                {
                                    // A well-known fuel seller dated after 1 Feb 2022 and up to 31
                                    // Dec 2022 is booked with the 8% split, taken again because the
                                    // candidates hold the 23% one by now. A missing or unparsable
                                    // DATA counts as now.
                                    if (IsWellKnown(ledgerEntry["NIP"], c => c.Petrol) && (ParseDate(ledgerEntry["DATA"] as string) ?? DateTime.Now) > new DateTime(2022, 2, 1) && (ParseDate(ledgerEntry["DATA"] as string) ?? DateTime.Now) <= new DateTime(2022, 12, 31))
                                    {
                                        nettoCandidate = Math.Round(totalNetto / 1.08m, 2);
                                        vatCandidate = totalNetto - nettoCandidate;
                                        findingResolver.Resolve($"NETTO07", nettoCandidate);
                                        findingResolver.Resolve($"VAT07", vatCandidate);
                                    }
                                    else
                                    {
                                        findingResolver.Resolve($"NETTO22", nettoCandidate);
                                        findingResolver.Resolve($"VAT22", vatCandidate);
                                    }
                                }
                                else if (totalNetto != 0m)
                                {
                                    // An unmatched amount from a seller outside the OnlyVatInvoice
                                    // test is booked as NETTO_NP with REJESTR "0".
                                    findingResolver.Resolve($"NETTO_NP", totalNetto);
                                    findingResolver.Resolve($"REJESTR", "0");
                                }
                            }
                        }
                    }
                }
            }

            // Whatever the chain produced is resolved as BRUTTO, including 0m when every source
            // failed.
            findingResolver.Resolve("BRUTTO", totalNetto);

            // A paid amount found after a payment key becomes WARTOSC_Z.
            var amountPaid = findingResolver.Resolve(paidValues);
            if (!string.IsNullOrEmpty(amountPaid))
            {
                findingResolver.Resolve("WARTOSC_Z", ParseDecimal(amountPaid));
            }

            // Phrases stating payment, and FullPayment companies below, resolve WARTOSC_Z to the
            // whole total after the keyed paid amount.
            if (ocrResult.ContainsIgnoreCase("Faktura została opłacona") || ocrResult.ContainsIgnoreCase("Zapłacono gotówką") || ocrResult.ContainsIgnoreCase("Zaplacono przelewem"))
            {
                findingResolver.Resolve("WARTOSC_Z", totalNetto);
            }

            if (IsWellKnown(ledgerEntry["NIP"], c => c.FullPayment))
            {
                findingResolver.Resolve("WARTOSC_Z", totalNetto);
            }

            return ledgerEntry;
        }

        /// <summary>
        /// Reads the text blocks under a caption into NAZWA_PEL, ADRES, KOD, MIASTO and KRAJ.
        /// OcrToText joins the blocks into lines, a trailing country name is stripped, and the
        /// first template that matches fills the keys.
        /// </summary>
        private static void ResolveCustomer(Context<OcrRectangle> buyerCaption, FindingResolver findingResolver)
        {
            var candidates = buyerCaption.FindClosest("^.*$", 250, SearchDirection.Below, 315).List;
            if (!candidates.Any())
            {
                return;
            }

            // An even number of blocks whose first half equals the second half word for word is
            // treated as read twice, and only the first half is kept. For example, A, B, A, B
            // becomes A, B.
            if (candidates.Count() % 2 == 0)
            {
                var readTwice = true;
                for (var i = 0; i < candidates.Count / 2; i++)
                {
                    if (candidates[i].Word != candidates[i + candidates.Count / 2].Word)
                    {
                        readTwice = false;
                    }
                }

                if (readTwice)
                {
                    candidates = candidates.Take(candidates.Count / 2).ToList();
                }
            }

            // The candidate list is non-empty here, as OcrToText requires.
            var text = OcrToText(candidates);
            var foreign = false;

            // The first country that the joined text ends with is cut off and resolved as KRAJ.
            // The comparison is case-sensitive.
            var countriesRepository = new CountriesRepository();
            var countries = countriesRepository.GetCountries();
            foreach (var country in countries)
            {
                if (text.EndsWith(country))
                {
                    text = text.Substring(0, text.Length - (country.Length));
                    findingResolver.Resolve("KRAJ", country);
                    // Every country except "Polska" selects the templates for foreign addresses,
                    // with a free-form postal code.
                    if (country != "Polska")
                    {
                        foreign = true;
                    }

                    break;
                }
            }

            // The Polish templates need an NN-NNN postal code. The first also needs an address
            // starting with "ul.". In the first two, Singleline lets the address run over several
            // lines, and in the first the name too. The third keeps each part on one line, and the
            // fourth lets the code follow the address on the same line.
            var templates = new[]
            {
                new Regex(@"^(?<name>.*)\n(?<address>ul\..*)\n(?<postal>\b\d\d-\d\d\d\b)(?<city>[^\n]*)", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.Singleline),
                new Regex(@"^(?<name>[^\n]*)\n(?<address>.*)\n(?<postal>\b\d\d-\d\d\d\b)(?<city>[^\n]*)", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.Singleline),
                new Regex(@"^(?<name>.*)\n(?<address>.*)\n(?<postal>\b\d\d-\d\d\d\b)(?<city>.*)", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled),
                new Regex(@"^(?<name>.*)\n(?<address>.*)(?<postal>\b\d\d-\d\d\d\b)(?<city>.*)", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled),
            };

            if (foreign)
            {
                // The foreign templates accept any run of digits and hyphens, followed by a space,
                // as the postal code, then fall back to the Polish code shape.
                templates = new []
                {
                    new Regex(@"^(?<name>.*)\n(?<address>.*)\n(?<postal>[\d-]*) (?<city>.*)", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled),
                    new Regex(@"^(?<name>.*)\n(?<address>.*)(?<postal>\b\d\d-\d\d\d\b)(?<city>.*)", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled),
                };
            }

            foreach (var template in templates)
            {
                var match = template.Match(text);
                if (match.Success)
                {
                    // Group 0, the whole match, has no case in the switch and is ignored. Each
                    // value is trimmed of spaces, commas and dots, and its line breaks become
                    // spaces.
                    foreach (Group group in match.Groups.OfType<Group>())
                    {
                        string type = @group.Name;
                        string value = @group.Value;
                        value = value.Trim(' ', ',', '.');
                        value = value.Replace('\n', ' ');

                        switch (type)
                        {
                            case "name":
                                // A one-word name with exactly two capitals is split at each
                                // lower-to-upper change. For example, "AbcDef" becomes "Abc Def".
                                if (value.Count(o => char.IsUpper(o)) == 2 && !value.Any(o => o == ' '))
                                {
                                    value = Regex.Replace(value, @"[a-z][A-Z]", m => $"{m.Value[0]} {m.Value[1]}");
                                }

                                findingResolver.Resolve("NAZWA_PEL", value);
                                break;
                            case "address":
                                findingResolver.Resolve("ADRES", value);
                                break;
                            case "postal":
                                findingResolver.Resolve("KOD", value);
                                break;
                            case "city":
                                // A trailing "Poland" or "Polska" is removed from the city.
                                if (value.EndsWith("Poland"))
                                {
                                    value = value.Replace("Poland", "");
                                }

                                if (value.EndsWith("Polska"))
                                {
                                    value = value.Replace("Polska", "");
                                }

                                findingResolver.Resolve("MIASTO", value);
                                break;
                        }
                    }

                    // Only the first matching template is used.
                    break;
                }
            }
        }

        /// <summary>
        /// Joins blocks into text. Blocks are ordered by Y rounded to tens; a block whose rounded Y
        /// differs from the previous one starts a new line, otherwise a space joins it. Decimal
        /// Math.Round rounds halves to even, so Y 101, 104 and 105 all map to row 100, while Y 115
        /// maps to 120. Blocks within one row keep their input order, since OrderBy is stable. The
        /// list must not be empty, because First() throws.
        /// </summary>
        private static string OcrToText(IEnumerable<Candidate> candidates)
        {
            var text = new StringBuilder();
            var orderedCandidates = candidates.OrderBy(o => Math.Round(o.Location.Y / 10m, 0));
            var lastY = (decimal) orderedCandidates.First().Location.Y / 10 * 10;
            foreach (var candidate in orderedCandidates)
            {
                var tolerancedY = (Math.Round((decimal) candidate.Location.Y / 10) * 10);
                if (text.Length > 0)
                {
                    if (tolerancedY != lastY)
                    {
                        text.Append("\n");
                    }
                    else
                    {
                        text.Append(" ");
                    }
                }

                lastY = tolerancedY;
                text.Append(candidate.Word);
            }

            return text.ToString();
        }

        /// <summary>
        /// Sets SPRZEDAZ to 1 where the company's NIP is placed as the seller's and to 0 where it
        /// is the buyer's, returning at the first decision. The tests run in this order: an
        /// existing 0 or 1, a known seller's NIP, a document whose only NIP is the company's, the
        /// layout of captions and NIPs, the NIPs nearest the captions, and finally the first NIP
        /// found. Here nip still includes the company's own NIP.
        /// </summary>
        private static void IsBuyInvoice(OcrResult ocrResult, string companyNip, LedgerEntry ledgerEntry, FindingResolver findingResolver, IList<Finding> nip, IList<Finding> pesel)
        {
            if (ledgerEntry["SPRZEDAZ"] is int intValue && (intValue == 0 || intValue == 1))
            {
                return;
            }

            // A counterparty NIP from wellKnownCompanies means a purchase.
            if (wellKnownCompanies.Any(o => !string.IsNullOrEmpty(o.Nip) && o.Nip.IsSameNip(ledgerEntry["NIP"] as string)))
            {
                findingResolver.Resolve("SPRZEDAZ", 0);
                return;
            }

            // Outside VAT_RR, a document whose NIPs, with "PL" removed, are all one number equal
            // to the company's is a sale.
            if (ledgerEntry["OZN_VAT"] as string != "VAT_RR")
            {
                var normalizedNipWithoutPatterns = nip.Select(o => o.Word.Replace("PL", "")).Distinct();
                if (normalizedNipWithoutPatterns.Count() == 1 && companyNip.IsSameNip(normalizedNipWithoutPatterns.Single()))
                {
                    findingResolver.Resolve("SPRZEDAZ", 1);
                    return;
                }
            }

            // Finds the buyer and seller captions, where the seller set includes the VAT_RR
            // captions. Then finds the nearest NIP-like text below each: ten or eleven digits with
            // optional space or hyphen separators.
            var buyer = ocrResult.FindRectangle(buyerQualifiers);
            var seller = ocrResult.FindRectangle(sellerRrQualifiers.Union(sellerQualifiers).ToList());

            var closestNipIfBuyerTop =
                buyer.FindClosest(@"\d\d[ -]?\d[ -]?\d[ -]?\d[ -]?\d[ -]?\d[ -]?\d[ -]?\d\d\d?", 1200, SearchDirection.Below, 150);
            var buyerTopNip = closestNipIfBuyerTop.Text;
            var closestNipIfSellerTop =
                seller.FindClosest(@"(PL)?\d\d[ -]?\d[ -]?\d[ -]?\d[ -]?\d[ -]?\d[ -]?\d[ -]?\d\d\d?", 1200, SearchDirection.Below, 150);
            var sellerTopNip = closestNipIfSellerTop.Text;

            // If either NIP is missing, or both captions found the same one, the search is
            // repeated in any direction.
            if (buyerTopNip == null || sellerTopNip == null || buyerTopNip == sellerTopNip)
            {
                closestNipIfBuyerTop =
                    buyer.FindClosest(@"\d\d[ -]?\d[ -]?\d[ -]?\d[ -]?\d[ -]?\d[ -]?\d[ -]?\d\d\d?", 1200, SearchDirection.Any, 150);
                buyerTopNip = closestNipIfBuyerTop.Text;
                closestNipIfSellerTop =
                    seller.FindClosest(@"(PL)?\d\d[ -]?\d[ -]?\d[ -]?\d[ -]?\d[ -]?\d[ -]?\d[ -]?\d\d\d?", 1200, SearchDirection.Any, 150);
                sellerTopNip = closestNipIfSellerTop.Text;
            }

            // Still undecided with exactly two distinct NIPs: the one whose largest box Y is more
            // than 100 below the other's is taken as the seller's. When the two lie within 100 of
            // each other, nothing changes.
            if (buyerTopNip == null || sellerTopNip == null || buyerTopNip == sellerTopNip)
            {
                var distinct = nip.Select(o => o.Word).Distinct().ToList();
                if (distinct.Count() == 2)
                {
                    var firstNip = distinct[0];
                    var secondNip = distinct[1];
                    var firstBoxes = ocrResult.FindRectangle(new[] {firstNip}).List;
                    var secondBoxes = ocrResult.FindRectangle(new[] {secondNip}).List;
                    if (firstBoxes.Any() && secondBoxes.Any())
                    {
                        var firstY = firstBoxes.Max(o => o.Y);
                        var secondY = secondBoxes.Max(o => o.Y);
                        if (firstY < secondY - 100)
                        {
                            sellerTopNip = firstNip;
                            buyerTopNip = secondNip;
                        }

                        if (firstY > secondY + 100)
                        {
                            sellerTopNip = secondNip;
                            buyerTopNip = firstNip;
                        }
                    }
                }
            }

            // The layout test uses the first page and only NIPs that have a location. For VAT_RR
            // documents, located PESEL findings join them.
            var formPage = ocrResult.Pages.FirstOrDefault();
            var formNips = nip.Where(o => o.Location != null).ToArray();

            if (ledgerEntry["OZN_VAT"] as string == "VAT_RR")
            {
                formNips = formNips.Union(pesel).Where(o => o.Location != null).ToArray();
            }

            if (buyer != null && seller != null && buyer.Location != null && seller.Location != null)
            {
                // Each pair i < j is tried both ways round. With the captions side by side, the
                // company's NIP on the buyer's side gives 0 and on the seller's side gives 1. With
                // both captions and both NIPs on the left, the vertical order caption, NIP,
                // caption, NIP assigns each NIP to the caption above it.
                for (var i = 0; i < formNips.Length; i++)
                {
                    for (var j = i + 1; j < formNips.Length; j++)
                    {
                        if (buyer.Location.IsOnLeftSide(formPage) && formNips[i].Location.IsOnLeftSide(formPage) && seller.Location.IsOnRightSide(formPage) && formNips[j].Location.IsOnRightSide(formPage))
                        {
                            if (companyNip.IsSameNip(formNips[i].Word))
                            {
                                findingResolver.Resolve("SPRZEDAZ", 0);
                                return;
                            }

                            if (companyNip.IsSameNip(formNips[j].Word))
                            {
                                findingResolver.Resolve("SPRZEDAZ", 1);
                                return;
                            }
                        }

                        if (buyer.Location.IsOnLeftSide(formPage) && formNips[j].Location.IsOnLeftSide(formPage) && seller.Location.IsOnRightSide(formPage) && formNips[i].Location.IsOnRightSide(formPage))
                        {
                            if (companyNip.IsSameNip(formNips[j].Word))
                            {
                                findingResolver.Resolve("SPRZEDAZ", 0);
                                return;
                            }

                            if (companyNip.IsSameNip(formNips[i].Word))
                            {
                                findingResolver.Resolve("SPRZEDAZ", 1);
                                return;
                            }
                        }

                        if (buyer.Location.IsOnRightSide(formPage) && formNips[i].Location.IsOnRightSide(formPage) && seller.Location.IsOnLeftSide(formPage) && formNips[j].Location.IsOnLeftSide(formPage))
                        {
                            if (companyNip.IsSameNip(formNips[i].Word))
                            {
                                findingResolver.Resolve("SPRZEDAZ", 0);
                                return;
                            }

                            if (companyNip.IsSameNip(formNips[j].Word))
                            {
                                findingResolver.Resolve("SPRZEDAZ", 1);
                                return;
                            }
                        }

                        if (buyer.Location.IsOnRightSide(formPage) && formNips[j].Location.IsOnRightSide(formPage) && seller.Location.IsOnLeftSide(formPage) && formNips[i].Location.IsOnLeftSide(formPage))
                        {
                            if (companyNip.IsSameNip(formNips[j].Word))
                            {
                                findingResolver.Resolve("SPRZEDAZ", 0);
                                return;
                            }

                            if (companyNip.IsSameNip(formNips[i].Word))
                            {
                                findingResolver.Resolve("SPRZEDAZ", 1);
                                return;
                            }
                        }

                        if (buyer.Location.IsOnLeftSide(formPage) && formNips[i].Location.IsOnLeftSide(formPage) && seller.Location.IsOnLeftSide(formPage) && formNips[j].Location.IsOnLeftSide(formPage))
                        {
                            if (buyer.Location.IsAbove(formNips[i].Location) && formNips[i].Location.IsAbove(seller.Location) && seller.Location.IsAbove(formNips[j].Location))
                            {
                                if (companyNip.IsSameNip(formNips[i].Word))
                                {
                                    findingResolver.Resolve("SPRZEDAZ", 0);
                                    return;
                                }

                                if (companyNip.IsSameNip(formNips[j].Word))
                                {
                                    findingResolver.Resolve("SPRZEDAZ", 1);
                                    return;
                                }
                            }

                            if (buyer.Location.IsAbove(formNips[j].Location) && formNips[j].Location.IsAbove(seller.Location) && seller.Location.IsAbove(formNips[i].Location))
                            {
                                if (companyNip.IsSameNip(formNips[i].Word))
                                {
                                    findingResolver.Resolve("SPRZEDAZ", 1);
                                    return;
                                }

                                if (companyNip.IsSameNip(formNips[j].Word))
                                {
                                    findingResolver.Resolve("SPRZEDAZ", 0);
                                    return;
                                }
                            }

                            if (seller.Location.IsAbove(formNips[i].Location) && formNips[i].Location.IsAbove(buyer.Location) && buyer.Location.IsAbove(formNips[j].Location))
                            {
                                if (companyNip.IsSameNip(formNips[i].Word))
                                {
                                    findingResolver.Resolve("SPRZEDAZ", 1);
                                    return;
                                }

                                if (companyNip.IsSameNip(formNips[j].Word))
                                {
                                    findingResolver.Resolve("SPRZEDAZ", 0);
                                    return;
                                }
                            }

                            if (seller.Location.IsAbove(formNips[j].Location) && formNips[j].Location.IsAbove(buyer.Location) && buyer.Location.IsAbove(formNips[i].Location))
                            {
                                if (companyNip.IsSameNip(formNips[j].Word))
                                {
                                    findingResolver.Resolve("SPRZEDAZ", 1);
                                    return;
                                }

                                if (companyNip.IsSameNip(formNips[i].Word))
                                {
                                    findingResolver.Resolve("SPRZEDAZ", 0);
                                    return;
                                }
                            }
                        }
                    }
                }
            }

            // Fallback on the caption-nearest NIPs when they differ. The company's NIP under the
            // buyer caption gives 0; under the seller caption it gives 1. With no seller NIP, a
            // buyer NIP that is not the company's but equals the first NIP found gives 1.
            if (buyerTopNip != sellerTopNip)
            {
                if (!string.IsNullOrEmpty(buyerTopNip))
                {
                    if (companyNip.IsSameNip(buyerTopNip))
                    {
                        findingResolver.Resolve("SPRZEDAZ", 0);
                    }
                }

                if (!string.IsNullOrEmpty(sellerTopNip))
                {
                    if (companyNip.IsSameNip(sellerTopNip))
                    {
                        findingResolver.Resolve("SPRZEDAZ", 1);
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(buyerTopNip))
                    {
                        if (!companyNip.IsSameNip(buyerTopNip) && buyerTopNip.IsSameNip(nip.FirstOrDefault()?.Word))
                        {
                            findingResolver.Resolve("SPRZEDAZ", 1);
                        }
                    }
                }
            }

            // If still undecided, a first found NIP equal to the company's gives 1. Then a company
            // NIP under the buyer caption gives 0.
            if (ledgerEntry["SPRZEDAZ"] == null)
            {
                if (nip.FirstOrDefault()?.NormalizeNip()?.Word == companyNip)
                {
                    findingResolver.Resolve("SPRZEDAZ", 1);
                }

                if (buyerTopNip != null && companyNip.IsSameNip(buyerTopNip))
                {
                    findingResolver.Resolve("SPRZEDAZ", 0);
                }
            }
        }

        /// <summary>
        /// Accepts a value read from the entry; anything that is not a string is passed on as null.
        /// </summary>
        internal static bool IsWellKnown(object nip)
        {
           return IsWellKnown(nip as String);
        }

        internal static bool IsWellKnown(object nip, Func<Company, bool> predicate)
        {
            return IsWellKnown(nip as String, predicate);
        }

        internal static bool IsWellKnown(string nip)
        {
            return IsWellKnown(nip, c => true);
        }

        /// <summary>
        /// True when some entry whose Nip matches satisfies predicate. Entries without a Nip never
        /// match. With c =&gt; true this is a plain membership test.
        /// </summary>
        internal static bool IsWellKnown(string nip, Func<Company, bool> predicate)
        {
            return wellKnownCompanies.Where(o => o != null && o.Nip?.IsSameNip(nip) == true).Any(predicate);
        }

        /// <summary>
        /// Returns 0 for null, empty or unparsable text, which callers treat as nothing found. A "
        /// PLN" suffix is dropped. A US-grouped value loses its commas ("1,234.56" gives 1234.56),
        /// and a European-grouped one loses its dots ("1.234,56" gives "1234,56"). Then spaces and
        /// euro signs go and a comma becomes the point. NumberStyles.Any accepts a trailing minus,
        /// so "99,90-" gives -99.90.
        /// </summary>
        internal static decimal ParseDecimal(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return 0;
            }

            if (value.EndsWith(" PLN"))
            {
                value = value.Replace(" PLN", "");
            }

            if (Regex.IsMatch(value, @"^\d{1,3}(,\d{3})*(\.\d{2})(?!\.)$"))
            {
                value = value.Replace(",", "");
            }

            if (Regex.IsMatch(value, @"^-?\d{1,3}(\.\d{3})*(,\d{2})-?$"))
            {
                value = value.Replace(".", "");
            }

            var output = 0m;
            if (Decimal.TryParse(value.Replace(" ", "").Replace(",", ".").Replace("€", ""), NumberStyles.Any, CultureInfo.InvariantCulture, out output))
            {
                return output;
            }

            return 0;
        }

        /// <summary>
        /// Tries four exact invariant formats in order: year-first with dashes or slashes, then
        /// day-first with slashes or dashes. Anything else, including dotted dates, gives null.
        /// Parse reads it only in the fuel-seller test.
        /// </summary>
        internal static DateTime? ParseDate(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            var output = new DateTime();
            if (DateTime.TryParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out output))
            {
                return output;
            }
            if (DateTime.TryParseExact(value, "yyyy/MM/dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out output))
            {
                return output;
            }
            if (DateTime.TryParseExact(value, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out output))
            {
                return output;
            }
            if (DateTime.TryParseExact(value, "dd-MM-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out output))
            {
                return output;
            }

            return null;
        }

        /// <summary>
        /// Maps text to a code by the first sign found, in this order: euro sign, dollar sign, zł,
        /// zl, PLN, EUR, USD. For example, "12,00 zł" gives PLN. Empty text or text without a sign
        /// gives null.
        /// </summary>
        internal static string ParseCurrencySymbol(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            if (value.Contains(@"€"))
            {
                return "EUR";
            }

            if (value.Contains(@"$"))
            {
                return "USD";
            }

            if (value.Contains(@"zł"))
            {
                return "PLN";
            }

            if (value.Contains(@"zl"))
            {
                return "PLN";
            }

            if (value.Contains(@"PLN"))
            {
                return "PLN";
            }

            if (value.Contains(@"EUR"))
            {
                return "EUR";
            }

            if (value.Contains(@"USD"))
            {
                return "USD";
            }

            return null;
        }
    }
}
