using System.Collections.Generic;

namespace ERPServerLibrary
{
    /// <summary>
    /// One condition of a paged list's filters: the column, how it compares ("eq", "contains",
    /// "startswith") and the value.
    /// </summary>
    public class Filter
    {
        public string field { get; set; }
        public string @operator { get; set; }
        public object value { get; set; }
    }

    /// <summary>
    /// A paged list's filters with the page asked for.
    /// </summary>
    public class FilteringInfo
    {
        public List<Filter> filters { get; set; } = new List<Filter>();
        public int currentPage { get; set; }
        public int maxResultCount { get; set; }
    }
}
