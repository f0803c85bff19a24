/*
 * Renders a query parameter as URL-encoded name=value, converting the value to text first. For
 * example, name "a b" with value 5 becomes "a+b=5".
 */
using System;
using System.Diagnostics;
using System.Web;

namespace WeldeRia.MK.Ocr.Generic.Formatters
{
    [DebuggerDisplay("{ToQuery()}")]
    public class QueryParameterFormatter : Formatter<QueryParameter>
    {
        public override string ToQuery(QueryParameter queryParameter)
        {
            var value = Convert.ToString(queryParameter.Value);
            return HttpUtility.UrlEncode(queryParameter.Name) + "=" + HttpUtility.UrlEncode(value);
        }

        public QueryParameterFormatter()
        {
        }
    }
}
