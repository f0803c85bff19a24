/*
 * Builds one page of a sequence from a page query, recording the total item count, the page count
 * and the current page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WeldeRia.MK.Ocr.Proxy.Generic.Model;

namespace WeldeRia.MK.Ocr.Proxy.Generic
{
    public class PageResponse<T> : IPageResponse<T>
    {
        public PageResponse()
        {
        }

        public PageResponse(PageQuery pageQuery, IEnumerable<T> response)
        {
            Count = response.Count();
            // PageNumber is 1-based: with PageNumber 2 and PageSize 10, items 11 to 20 are taken.
            List = response.Skip((pageQuery.PageNumber - 1) * pageQuery.PageSize).Take(pageQuery.PageSize).ToArray();
            Page = pageQuery.PageNumber;
            // Decimal division rounds up the partial last page: 25 items at page size 10 give 2.5,
            // so there are 3 pages.
            Pages = (int) Math.Ceiling((decimal) response.Count() / pageQuery.PageSize);
        }

        public int Count { get; set; }
        public int Pages { get; set; }
        public int Page { get; set; }
        public T[] List { get; set; }
    }
}
