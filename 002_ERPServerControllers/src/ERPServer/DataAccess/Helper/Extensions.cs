using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ClosedXML.Excel;

namespace ERPServer.DataAccess.Helper.Extensions
{
    /// <summary>
    /// Extension methods that the controllers and data-access classes share.
    /// </summary>
    public static partial class Extensions
    {
        /// <summary>
        /// The first sheet of an .xlsx file as a table named after the sheet: its first row the
        /// column names, every cell as text. A missing file throws.
        /// </summary>
        public static Task<DataTable> ReadFromExcelToDataTableAsync(this string filePath)
        {
            return Task.Run(() =>
            {
                using (var workbook = new XLWorkbook(filePath))
                {
                    var sheet = workbook.Worksheets.First();
                    var table = new DataTable(sheet.Name);
                    var used = sheet.RangeUsed();
                    if (used == null)
                        return table;
                    var rows = used.Rows().ToList();
                    foreach (var cell in rows[0].Cells())
                        table.Columns.Add(cell.GetString());
                    foreach (var row in rows.Skip(1))
                        table.Rows.Add(Enumerable.Range(1, table.Columns.Count).Select(i => (object)row.Cell(i).GetString()).ToArray());
                    return table;
                }
            });
        }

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
