/*
 * Helpers for the proxy's HTTP work. JSON is read and written with DataContractJsonSerializer in
 * simple dictionary format. Web responses become typed objects, with optional saving of the raw
 * text and a dump to C:\MK\Raporty when parsing fails. Query strings are built through the API's
 * formatter collection, and model property names are mapped to API field names through attributes.
 * Small string and request-body helpers round it out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Serialization;
using WeldeRia.MK.Ocr.Proxy.Generic.Formatters;
using WeldeRia.MK.Ocr.Proxy.Generic.Model;

namespace WeldeRia.MK.Ocr.Proxy.Generic
{
    public static class Extensions
    {
        /// <summary>
        /// Serializes using the runtime type of input, so members of a derived type are written.
        /// The stream is rewound so the reader starts at the written JSON.
        /// </summary>
        public static string WriteObject<T>(this T input)
        {
            var settings = new DataContractJsonSerializerSettings { UseSimpleDictionaryFormat = true };
            var serializer = new DataContractJsonSerializer(input.GetType(), settings);
            using (var outputStream = new MemoryStream())
            {
                serializer.WriteObject(outputStream, input);
                outputStream.Seek(0, SeekOrigin.Begin);
                using (var sr = new StreamReader(outputStream))
                {
                    return sr.ReadToEnd();
                }
            }
        }

        public static T ReadObject<T>(this string input)
        {
            // The string is turned into UTF-16 bytes before the stream overload deserializes it.
            using (var inputStream = new MemoryStream(Encoding.Unicode.GetBytes(input)))
            {
                return ReadObject<T>(inputStream);
            }
        }

        public static T ReadObject<T>(this Stream stream)
        {
            var settings = new DataContractJsonSerializerSettings { UseSimpleDictionaryFormat = true };
            return (T)new DataContractJsonSerializer(typeof(T), settings).ReadObject(stream);
        }

        /// <summary>
        /// Sends the request synchronously. The response is then read, optionally saved, and parsed
        /// by ReadObject.
        /// </summary>
        public static T GetResponse<T>(this WebRequest request, string saveResponseToFile = null)
        {
            return request.GetResponse().ReadObject<T>(saveResponseToFile);
        }

        public static T ReadObject<T>(this WebResponse response, string saveResponseToFile = null)
        {
            // The whole body is read first so the same text can be saved and, on failure, dumped.
            var response_string = response.ReadString();
            try
            {
                if (saveResponseToFile != null)
                {
                    try
                    {
                        System.IO.Directory.CreateDirectory(System.IO.Directory.GetParent(saveResponseToFile).FullName);
                        System.IO.File.WriteAllText(saveResponseToFile, response_string);
                    }
                    catch
                    {
                        // A failed save only shows a message. Parsing still goes ahead.
                        MessageBox.Show("Nie można zapisać pliku " + saveResponseToFile, "Niepowodzenie", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                }
                return response_string.ReadObject<T>();
            }
            catch (Exception)
            {
                MessageBox.Show("Wystąpił problem w trakcie odczytu danych. Raport zostanie zapisany w katalogu C:\\MK\\Raporty", "Niepowodzenie", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                try
                {
                    System.IO.Directory.CreateDirectory(@"C:\MK\Raporty");
                    // Ticks keep each dump file name distinct. The original exception is rethrown
                    // after the dump.
                    System.IO.File.WriteAllText(string.Format(@"C:\MK\Raporty\Ocr-Error-{0}.json", DateTime.Now.Ticks), response_string);
                }
                catch
                {
                    MessageBox.Show("Nie można zapisać pliku do C:\\MK\\Raporty", "Niepowodzenie", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                throw;
            }
        }

        public static string ReadString(this WebResponse response)
        {
            using (var responseStream = response.GetResponseStream())
            {
                // Only the response stream is disposed here, and the text is decoded as UTF-8.
                return new StreamReader(responseStream).ReadToEnd();
            }
        }

        public static string Base64Encode(this string plainText)
        {
            // UTF-8 bytes, then Base64: "ab" gives "YWI=".
            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(plainText));
        }

        /// <summary>
        /// With no queries the resource is returned unchanged. Otherwise each query is formatted by
        /// the formatter found for its type and the results are joined with "&amp;".
        /// </summary>
        public static string MakeQuery(this IApi api, string resource, params IUrlFormattable[] queries)
        {
            if (queries.Count() == 0)
            {
                return resource;
            }
            else
            {
                var formatters = api.Formatters;
                // The trims drop empty trailing fragments. For example, "docs" with fragments
                // "a=1" and "" gives "docs?a=1&", trimmed to "docs?a=1". A single empty fragment
                // gives "docs?", trimmed to "docs".
                return (resource + "?" + queries.Select(o => formatters.Find(o).ToQuery(o)).Aggregate((o, p) => o += "&" + p)).TrimEnd('&').TrimEnd('?');
            }
        }

        /// <summary>
        /// A name that is not a public instance property of T passes through unchanged. A known
        /// property maps to its OrderBy name, else its XmlElement name, else its DataMember name. A
        /// property with none of these attributes maps to null.
        /// </summary>
        private static string MapToApiProperty<T>(this string property)
        {
            var propertyInfo = typeof(T).GetProperty(property, BindingFlags.Instance | BindingFlags.Public);
            if (propertyInfo == null)
            {
                return property;
            }
            return propertyInfo.GetCustomAttribute<OrderByAttribute>()?.Name ?? propertyInfo.GetCustomAttribute<XmlElementAttribute>()?.ElementName ?? propertyInfo.GetCustomAttribute<DataMemberAttribute>()?.Name;
        }

        public static ICollection<string> MapToApiProperties<T>(this ICollection<string> properties)
        {
            // Null results are dropped, so properties without a mapping attribute disappear while
            // unknown names are kept.
            return properties.Select(o => o.MapToApiProperty<T>()).Where(o => o != null).ToList();
        }

        public static ICollection<Filter> MapToApiProperties<T>(this ICollection<Filter> properties)
        {
            // Each filter's Field is rewritten in place. The returned list is new and leaves out
            // filters whose field mapped to null.
            foreach (var filter in properties)
            {
                filter.Field = filter.Field.MapToApiProperty<T>();
            }
            return properties.Where(o => o.Field != null).ToList();
        }

        /// <summary>
        /// A case-insensitive Regex.Replace: pattern is a regular expression.
        /// </summary>
        public static string ReplaceIgnoreCase(this string text, string pattern, string replacement)
        {
            return Regex.Replace(text, pattern, replacement, RegexOptions.IgnoreCase);
        }

        public static bool ContainsIgnoreCase(this string text, string value)
        {
            // Uses an ordinal comparison, so no culture rules apply.
            return text.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public static bool IsAtLeastOneDigit(this string text)
        {
            // char.IsDigit accepts any Unicode decimal digit. An empty string gives false.
            return text.Any(char.IsDigit);
        }

        public static bool IsDigitsOnly(this string text)
        {
            // The length check makes an empty string false, since All alone would return true.
            return text.Length > 0 && text.All(char.IsDigit);
        }

        public static void WithContent(this HttpWebRequest request, string content)
        {
            // ContentLength counts UTF-8 bytes, not characters: "zł" is 2 characters but 3 bytes.
            // It is set before the request stream is opened.
            var byteArray = System.Text.Encoding.UTF8.GetBytes(content);
            request.ContentLength = byteArray.Length;
            using (var requestStream = request.GetRequestStream())
            {
                requestStream.Write(byteArray, 0, byteArray.Length);
            }
        }
    }
}
