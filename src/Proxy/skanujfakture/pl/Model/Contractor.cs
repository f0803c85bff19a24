/*
 * Gives data contracts for parts of a skanujfakture reply. Most of them wrap a single string under
 * the key name. Rate holds a decimal under value, and the empty contracts match objects whose
 * members are all skipped when read.
 */
using System.Runtime.Serialization;

namespace WeldeRia.MK.Ocr.Proxy.skanujfakture.pl.Model
{
    [DataContract(Name = "contractor")]
    public class Contractor
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "nip")]
        public string Nip { get; set; }

        /// <summary>
        /// This is a nested object under address; when the key is absent it stays null.
        /// </summary>
        [DataMember(Name = "address")]
        public Address Address { get; set; }
    }

    [DataContract(Name = "city")]
    public class City
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }
    }

    /// <summary>
    /// The postal code is kept as a string, so leading zeros survive.
    /// </summary>
    [DataContract(Name = "postCode")]
    public class PostCode
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }
    }

    [DataContract(Name = "street")]
    public class Street
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }
    }

    [DataContract(Name = "documentStatus")]
    public class DocumentStatus
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }
    }

    [DataContract(Name = "currency")]
    public class Currency
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }
    }

    /// <summary>
    /// Because Value is a non-nullable decimal, a reply without the value key gives 0 rather than
    /// null.
    /// </summary>
    [DataContract(Name = "rate")]
    public class Rate
    {
        [DataMember(Name = "value")]
        public decimal Value { get; set; }
    }

    /// <summary>
    /// Parts of the service's reply that nothing reads; their fields are left out.
    /// </summary>
    [DataContract(Name = "community")]
    public class Community
    {
    }

    /// <summary>
    /// With no DataMember, every key of this object is ignored when it is read, but the object
    /// itself still has to be valid JSON.
    /// </summary>
    [DataContract(Name = "province")]
    public class Province
    {
    }

    [DataContract(Name = "state")]
    public class State
    {
    }

    [DataContract(Name = "documentType")]
    public class DocumentType
    {
    }

    [DataContract(Name = "attribute")]
    public class Attribute
    {
    }

    [DataContract(Name = "ocr")]
    public class Ocr
    {
    }
}
