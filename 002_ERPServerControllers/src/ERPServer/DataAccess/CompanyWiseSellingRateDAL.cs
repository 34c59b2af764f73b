/*
 * Stores and reads each company's selling rates of the items, keyed by company and item code.
 * Rates sent from the screen (saveCompanyRate) and rates read from an uploaded file
 * (ImportFileForCompanyRate) both end in Save, which updates or inserts each rate inside one
 * transaction. ReadRows turns the first sheet of a .xlsx file, or a comma-separated file, into
 * rows keyed by header name. The import then builds a JSON object from each row and converts it to
 * CompanyWiseSellingRate. The list, lookup and delete methods each run one query through
 * DbConnectionInfo.Run and wrap the outcome with Answer.
 */
using ClosedXML.Excel;
using Dapper;
using ERPServer.Models;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.VisualBasic.FileIO;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Each company's selling rates of the items (table COMPANYWISESELLINGRATE, key COMPANYID, MCODE),
    /// saved from the screen or imported from a .csv or .xlsx file whose header names the fields.
    /// </summary>
    public class CompanyWiseSellingRateDAL
    {
        /// <summary>
        /// A column list shared by the full list and the lookup by company, so both return the same
        /// fields; each caller appends its own WHERE and ORDER BY.
        /// </summary>
        private const string RateQuery = "SELECT COMPANYID, COMPANYRATE_NAME, MCODE, RATE_A, RATE_B, STAMP, CREATED_BY FROM COMPANYWISESELLINGRATE";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public CompanyWiseSellingRateDAL(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        private static FunctionResponse Answer(string status, object result) => new FunctionResponse { status = status, result = result };

        /// <summary>Updates each company's rate of the item, or adds it where there is none, all or nothing.</summary>
        private async Task<FunctionResponse> Save(ConnectingUser user, IEnumerable<CompanyWiseSellingRate> rates)
        {
            return await _dbConnectionInfo.Run(user, async con =>
            {
                // BeginTransaction needs an open connection, so the connection is opened here
                // first.
                await con.OpenAsync();
                // Every update and insert is enlisted in this transaction; if any statement
                // throws, the transaction is disposed without Commit and none of the rates are
                // kept.
                using (SqlTransaction tran = con.BeginTransaction())
                {
                    int count = 0;
                    foreach (var rate in rates)
                    {
                        // Updates first and inserts only when no row matched COMPANYID and MCODE;
                        // e.g. three rates of which two exist give two updates and one insert. A
                        // rate repeated in the list is inserted once and then updated by its
                        // repeat.
                        if (await con.ExecuteAsync(@"UPDATE COMPANYWISESELLINGRATE SET COMPANYRATE_NAME = @COMPANYRATE_NAME, RATE_A = @RATE_A, RATE_B = @RATE_B, STAMP = @STAMP, CREATED_BY = @CREATED_BY
                            WHERE COMPANYID = @COMPANYID AND MCODE = @MCODE", rate, tran) == 0)
                            await con.ExecuteAsync(@"INSERT INTO COMPANYWISESELLINGRATE (COMPANYID, COMPANYRATE_NAME, MCODE, RATE_A, RATE_B, STAMP, CREATED_BY)
                                VALUES (@COMPANYID, @COMPANYRATE_NAME, @MCODE, @RATE_A, @RATE_B, @STAMP, @CREATED_BY)", rate, tran);
                        // Counts each rate whether it was updated or inserted, so the example
                        // above reports 3 company rates saved.
                        count++;
                    }
                    tran.Commit();
                    return Answer("ok", count + " company rates saved");
                }
            });
        }

        public Task<FunctionResponse> saveCompanyRate(ConnectingUser user, FunctionRequest<List<CompanyWiseSellingRate>> param)
        {
            // Refuses a missing request or an empty list before any connection is used, so Save
            // always gets at least one rate from here.
            if (param?.data == null || param.data.Count == 0)
                return Task.FromResult(Answer("error", "No company rates to save"));
            return Save(user, param.data);
        }

        public Task<FunctionResponse> getCompanySellingRateList(ConnectingUser user)
        {
            return _dbConnectionInfo.Run(user, async con => Answer("ok", await con.QueryAsync<CompanyWiseSellingRate>(RateQuery + " ORDER BY COMPANYID, MCODE")));
        }

        /// <summary>The company's rates, of one item where MCODE is given.</summary>
        public Task<FunctionResponse> getCompanyRateByID(ConnectingUser user, FunctionRequest<CompanyWiseSellingRate> queryObj)
        {
            return _dbConnectionInfo.Run(user, async con =>
            {
                // A null MCODE makes the second condition true for every row, which returns all
                // the company's items; a null COMPANYID matches nothing, so a missing request ends
                // in the not found error.
                var rates = (await con.QueryAsync<CompanyWiseSellingRate>(RateQuery + " WHERE COMPANYID = @COMPANYID AND (@MCODE IS NULL OR MCODE = @MCODE) ORDER BY MCODE",
                    new { queryObj?.data?.COMPANYID, queryObj?.data?.MCODE })).ToList();
                return rates.Count == 0 ? Answer("error", "Company rate not found") : Answer("ok", rates);
            });
        }

        public Task<FunctionResponse> deleteCompanyRate(ConnectingUser user, FunctionRequest<CompanyWiseSellingRate> param)
        {
            return _dbConnectionInfo.Run(user, async con =>
            {
                // Both keys are needed, and the affected-row count tells whether the rate existed.
                int rows = await con.ExecuteAsync("DELETE FROM COMPANYWISESELLINGRATE WHERE COMPANYID = @COMPANYID AND MCODE = @MCODE", new { param?.data?.COMPANYID, param?.data?.MCODE });
                return rows == 0 ? Answer("error", "Company rate not found") : Answer("ok", "Company rate deleted");
            });
        }

        /// <summary>Saves the rows of a .csv or .xlsx file (extension) whose first row names CompanyWiseSellingRate's fields.</summary>
        public async Task<FunctionResponse> ImportFileForCompanyRate(ConnectingUser user, IFormFile file, string extension)
        {
            List<CompanyWiseSellingRate> rates;
            // ReadRows is lazy, so the file is opened and read inside this ToList; errors reading
            // the file, or a header name given twice, are caught below as well.
            try
            {
                // Blank or missing cells are left out so their fields keep the type's defaults,
                // and the rest are trimmed; ToObject converts each text to its field's type, so a
                // non-numeric rate throws and ends in the Invalid file answer.
                rates = ReadRows(file, extension).Select(row => new JObject(row
                    .Where(cell => !string.IsNullOrWhiteSpace(cell.Value))
                    .Select(cell => new JProperty(cell.Key, cell.Value.Trim()))).ToObject<CompanyWiseSellingRate>()).ToList();
            }
            catch (Exception ex)
            {
                return Answer("error", "Invalid file: " + ex.Message);
            }
            // A file with only a header, or with no rows at all, gives no rates and stops here.
            if (rates.Count == 0)
                return Answer("error", "The file has no rows");
            return await Save(user, rates);
        }

        /// <summary>Each row after the header as header name: cell text.</summary>
        private static IEnumerable<Dictionary<string, string>> ReadRows(IFormFile file, string extension)
        {
            // All rows are read into memory before any is yielded, so the stream is already closed
            // when the caller gets the first row.
            var rows = new List<string[]>();
            using (var stream = file.OpenReadStream())
            {
                // Only .xlsx, in any letter case, is read as a workbook; every other extension is
                // parsed as comma-separated text.
                if (string.Equals(extension, ".xlsx", StringComparison.OrdinalIgnoreCase))
                {
                    // Reads the first worksheet. Each row takes its cells from column 1 to its
                    // last used cell, so blank leading cells stay as empty strings and the columns
                    // keep lining up with the header.
                    using (var workbook = new XLWorkbook(stream))
                        rows.AddRange(workbook.Worksheet(1).RowsUsed().Select(r => r.Cells(1, r.LastCellUsed().Address.ColumnNumber).Select(c => c.GetString()).ToArray()));
                }
                else
                {
                    // Comma-delimited, with quoted fields allowed, so a quoted value can hold
                    // commas.
                    using (var parser = new TextFieldParser(stream) { Delimiters = new[] { "," }, HasFieldsEnclosedInQuotes = true })
                        while (!parser.EndOfData)
                            rows.Add(parser.ReadFields());
                }
            }
            if (rows.Count == 0)
                yield break;
            // The first row is the header; its names are trimmed so that padding does not stop
            // them matching fields.
            string[] header = rows[0].Select(h => h.Trim()).ToArray();
            // Pairs each header name with the cell at its position. A short row gives null for its
            // missing cells, cells past the header are dropped, unnamed columns are skipped and
            // names match case-insensitively. A name repeated in the header makes ToDictionary
            // throw.
            foreach (var row in rows.Skip(1))
                yield return header.Select((name, i) => (name, value: i < row.Length ? row[i] : null))
                    .Where(c => c.name != "").ToDictionary(c => c.name, c => c.value, StringComparer.OrdinalIgnoreCase);
        }
    }
}
