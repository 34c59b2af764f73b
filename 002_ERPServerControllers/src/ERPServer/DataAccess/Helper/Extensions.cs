using System.Data;
using System.IO;
using System.Linq;

namespace ERPServer.DataAccess.Helper.Extensions
{
    /// <summary>
    /// Extension methods that several controllers call.
    /// </summary>
    public static partial class Extensions
    {
        /// <summary>
        /// Writes the table as CSV: a header of the column names, then one line a row; a value
        /// with a comma, quote or line break is quoted.
        /// </summary>
        public static void WriteToCsvFile(this DataTable table, string path)
        {
            static string Cell(object v)
            {
                string s = v?.ToString() ?? "";
                return s.IndexOfAny(new[] { ',', '"', '\n', '\r' }) >= 0 ? "\"" + s.Replace("\"", "\"\"") + "\"" : s;
            }
            var lines = new[] { string.Join(",", table.Columns.Cast<DataColumn>().Select(c => Cell(c.ColumnName))) }
                .Concat(table.Rows.Cast<DataRow>().Select(r => string.Join(",", r.ItemArray.Select(Cell))));
            File.WriteAllLines(path, lines);
        }
    }
}
