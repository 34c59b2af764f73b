using System;
using System.Collections.Generic;
using System.Linq;
using ERPServerLibrary;
using Newtonsoft.Json;

namespace ERPServer.DataAccess.QueryHelper
{
    /// <summary>
    /// One SQL text that gives the row count of a query and then one page of its rows. filters
    /// is a JSON list of { field, operator (eq, contains, startswith), value }; sort is "FIELD",
    /// "FIELD desc" or "-FIELD". Names must be plain column names; values are quoted.
    /// </summary>
    public static class PagingHelper
    {
        public static string GetPagedQuery(string query, int currentPage, int maxResultCount, string filters, string sort, string defaultSort, string defaultOrder)
        {
            var conditions = new List<string>();
            foreach (var f in JsonConvert.DeserializeObject<List<Filter>>(filters ?? "") ?? new List<Filter>())
            {
                string value = Convert.ToString(f.value)?.Replace("'", "''");
                switch ((f.@operator ?? "eq").ToLowerInvariant())
                {
                    case "eq": conditions.Add(Name(f.field) + " = N'" + value + "'"); break;
                    case "contains": conditions.Add(Name(f.field) + " LIKE N'%" + value + "%'"); break;
                    case "startswith": conditions.Add(Name(f.field) + " LIKE N'" + value + "%'"); break;
                    default: throw new ArgumentException("Invalid filter operator " + f.@operator);
                }
            }
            string field = defaultSort, order = defaultOrder;
            if (!string.IsNullOrWhiteSpace(sort))
            {
                var words = sort.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                field = words[0].TrimStart('-', '+');
                order = words[0].StartsWith("-") || (words.Length > 1 && words[1].Equals("desc", StringComparison.OrdinalIgnoreCase)) ? "DESC" : "ASC";
            }
            string from = " FROM (" + query + ") AS PagedQuery" + (conditions.Count == 0 ? "" : " WHERE " + string.Join(" AND ", conditions));
            string page = maxResultCount > 0 ? " OFFSET " + (Math.Max(currentPage, 1) - 1) * maxResultCount + " ROWS FETCH NEXT " + maxResultCount + " ROWS ONLY" : "";
            return "SELECT COUNT(*)" + from + "; SELECT *" + from + " ORDER BY " + Name(field) + " " + order + page;
        }

        private static string Name(string name)
        {
            if (string.IsNullOrEmpty(name) || !name.All(c => char.IsLetterOrDigit(c) || c == '_'))
                throw new ArgumentException("Invalid field name " + name);
            return "[" + name + "]";
        }
    }
}
