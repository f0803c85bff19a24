/*
 * Gives a property the API field name used when mapping sort and filter names, ahead of XmlElement
 * and DataMember.
 */
using System;

namespace WeldeRia.MK.Ocr.Proxy.Generic.Model
{
    [AttributeUsage(AttributeTargets.Property)]
    public class OrderByAttribute:Attribute
    {
        public OrderByAttribute(string name)
        {
            this.Name = name;
        }

        public string Name { get; private set; }
    }
}
