/*
 * Paging, ordering and filtering requests, each IUrlFormattable so a registered formatter can
 * render it. PageQuery defaults to page 1 of 50 with no ordering. Filter holds a field, an
 * operator and a value, and FilterQuery collects filters. MapToApiProperties rewrites model
 * property names to API names.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Web;
using WeldeRia.MK.Ocr.Proxy.Generic.Formatters;

namespace WeldeRia.MK.Ocr.Proxy.Generic.Model
{
    [DebuggerStepThrough]
    public class PageQuery : IUrlFormattable
    {
        public PageQuery()
        {
            this.PageNumber = 1;
            this.PageSize = 50;
            this.Order = new System.Collections.ObjectModel.Collection<string>();
        }

        public PageQuery(int pageNumer) : this()
        {
            this.PageNumber = pageNumer;
        }

        public PageQuery(int pageNumer, int pageSize) : this()
        {
            this.PageNumber = pageNumer;
            this.PageSize = pageSize;
        }

        /// <summary>
        /// A null or empty sortOrder leaves Order empty.
        /// </summary>
        public PageQuery(int pageNumer, int pageSize, string sortOrder) : this()
        {
            this.PageNumber = pageNumer;
            this.PageSize = pageSize;
            if (!string.IsNullOrEmpty(sortOrder))
            {
                this.Order.Add(sortOrder);
            }
        }

        /// <summary>
        /// Zero-based item offset: page 3 with size 50 gives 100, and page 1 gives 0.
        /// </summary>
        public int Offset
        {
            get
            {
                return (this.PageNumber - 1) * this.PageSize;
            }
        }

        public int PageNumber { get;set; }

        public int PageSize { get; set; }

        public ICollection<string> Order { get; private set; }

        public void MapToApiProperties<T>()
        {
            // Replaces Order with a new list, so references taken earlier do not see the mapping.
            // Unmapped names and "date_add" are dropped.
            Order = Extensions.MapToApiProperties<T>(Order).Where(o=>o!= "date_add").ToList();
        }
    }
    
    [DebuggerDisplay("{Field} {Operator} {Value}")]
    [DebuggerStepThrough]
    public class Filter:IUrlFormattable
    {
        public Filter(string field, string @operator, object value)
        {
            this.Field = field;
            this.Operator = @operator;
            this.Value = value;
        }

        /// <summary>
        /// The operator defaults to "=".
        /// </summary>
        public Filter(string field, object value):this(field, "=", value)
        {
        }
        public string Field { get; set; }

        public string Operator { get; set; }

        public object Value { get; set; }
    }

    [DebuggerStepThrough]
    public class FilterQuery : IUrlFormattable
    {
        public FilterQuery()
        {
            this.Filters = new System.Collections.ObjectModel.Collection<Filter>();
        }

        public ICollection<Filter> Filters { get; private set; }

        public void MapToApiProperties<T>()
        {
            // Filters are changed in place, and those whose field maps to null are dropped.
            Filters = Extensions.MapToApiProperties<T>(Filters);
        }
    }
}
