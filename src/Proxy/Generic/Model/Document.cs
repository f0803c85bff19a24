/*
 * Holds the fields of a recognized document as a string-keyed map, created empty or parsed from
 * "key=value" lines, and writes them back as a bracketed section headed by GroupName. Parsing
 * stores each line through the indexer, so parsed values are trimmed exactly like direct
 * assignments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

// ReSharper disable once CheckNamespace
namespace WeldeRia.MK.Ocr.Proxy.Generic.Model
{
    /// <summary>
    /// Содержит набор полей распознанного документа
    /// </summary>
    public class Document
    {
        private readonly Dictionary<string, object> values;

        /// <summary>
        /// Конструктор
        /// </summary>
        public Document()
        {
            values = new Dictionary<string, object>();
            GroupName = "Dokument";
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="text">Представление документа в текстовом формате</param>
        public Document(string text) : this()
        {
            // Выделить строки
            var stringList = text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var row in stringList)
            {
                if (!row.Contains("="))
                {
                    continue;
                }

                // The split is at the first '=', so "a=b=c" gives key "a" and value "b=c"; keys
                // are not trimmed.
                var key = row.Substring(0, row.IndexOf("="));
                var value = row.Substring(row.IndexOf("=") + 1);
                this[key] = value;
            }
        }

        public object this[string property]
        {
            get
            {
                if (!values.ContainsKey(property))
                {
                    return null;
                }

                return values[property];
            }
            set
            {
                if ((value != null) && (value is string))
                {
                    value = ((string)value).Trim();
                }

                // Assigning null to an absent key adds nothing, but null on an existing key stores
                // null rather than removing it.
                if ((value == null) && (!values.ContainsKey(property)))
                {
                    return;
                }

                values[property] = value;
            }
        }

        public string GetKey(int index)
        {
            // ElementAt walks the dictionary on each call, so indexes follow its enumeration
            // order, not the sorted order of ToString; an out-of-range index throws.
            return values.ElementAt(index).Key;
        }

        public string GetValue(int index)
        {
            return Convert.ToString(values.ElementAt(index).Value);
        }

        public int FieldCount => values.Count;
        public string GroupName { get; set; }

        public override string ToString()
        {
            StringBuilder result = new StringBuilder();
            result.AppendLine("[" + GroupName + "]");
            // Keys are sorted so the text output does not depend on insertion order.
            var orderedKeys = values.Keys.OrderBy(o => o);

            foreach (var key in orderedKeys)
            {
                result.AppendLine($"{key}={values[key]}");
            }

            return result.ToString();
        }
    }
}
