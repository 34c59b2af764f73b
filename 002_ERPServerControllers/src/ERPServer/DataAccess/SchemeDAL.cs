using Dapper;
using ImsPosLibraryCore.Models;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Schemes (table SCHEME, key SchemeID) and combo lists (SCHEMECOMBO: the lines of a combo share
    /// its ComboId). The lists and the combo reads are synchronous, as their callers take them.
    /// </summary>
    public class SchemeDAL
    {
        private const string SchemeQuery = "SELECT [SchemeID], [SchemeName], [SchemeType], [MCODE], [Quantity], [Discount], [DateStart], [DateEnd], [STATUS] FROM [dbo].[SCHEME]";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public SchemeDAL(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        public Task<FunctionResponse> saveScheme(ConnectingUser conUser, FunctionRequest<Scheme> param)
        {
            return _dbConnectionInfo.SaveInDatabase(conUser, param, "[dbo].[SCHEME]", "SchemeID", "Scheme");
        }

        public Task<FunctionResponse> getSchemeByID(ConnectingUser conUser, FunctionRequest<SchemeID> queryObj)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                var scheme = await con.QueryFirstOrDefaultAsync<Scheme>(SchemeQuery + " WHERE [SchemeID] = @id", new { id = queryObj?.data?.schemeID });
                if (scheme == null)
                    return new FunctionResponse { status = "error", result = "Scheme not found" };
                return new FunctionResponse { status = "ok", result = scheme };
            });
        }

        public Task<FunctionResponse> deleteScheme(ConnectingUser conUser, FunctionRequest<Scheme> param)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                int rows = await con.ExecuteAsync("DELETE FROM [dbo].[SCHEME] WHERE [SchemeID] = @SchemeID", new { param?.data?.SchemeID });
                if (rows == 0)
                    return new FunctionResponse { status = "error", result = "Scheme not found" };
                return new FunctionResponse { status = "ok", result = "Scheme deleted" };
            });
        }

        public FunctionResponse getAllSchemeList(ConnectingUser conUser)
        {
            return _dbConnectionInfo.RunNow(conUser, con => new FunctionResponse { status = "ok", result = con.Query<Scheme>(SchemeQuery + " ORDER BY [SchemeName]") });
        }

        /// <summary>
        /// The schemes in force: STATUS 1 and today within DateStart..DateEnd (an open end counts).
        /// </summary>
        public FunctionResponse GetAllScheme(ConnectingUser conUser)
        {
            return _dbConnectionInfo.RunNow(conUser, con => new FunctionResponse
            {
                status = "ok",
                result = con.Query<Scheme>(SchemeQuery + " WHERE [STATUS] = 1 AND (CAST([DateStart] AS DATE) <= CAST(GETDATE() AS DATE) OR [DateStart] IS NULL) AND (CAST([DateEnd] AS DATE) >= CAST(GETDATE() AS DATE) OR [DateEnd] IS NULL) ORDER BY [SchemeName]")
            });
        }

        /// <summary>
        /// queryObj is { data: filter } or the bare filter: SchemeName (part of it), SchemeType,
        /// MCODE and STATUS, each where given.
        /// </summary>
        public FunctionResponse GetSchemeList(ConnectingUser conUser, object queryObj)
        {
            var conditions = new List<string>();
            var param = new DynamicParameters();
            string name = RequestBody.Value(queryObj, "SchemeName");
            if (!string.IsNullOrEmpty(name))
            {
                conditions.Add("[SchemeName] LIKE @SchemeName");
                param.Add("SchemeName", "%" + name + "%");
            }
            foreach (var field in new[] { "SchemeType", "MCODE", "STATUS" })
            {
                string value = RequestBody.Value(queryObj, field);
                if (!string.IsNullOrEmpty(value))
                {
                    conditions.Add("[" + field + "] = @" + field);
                    param.Add(field, value);
                }
            }
            string where = conditions.Count == 0 ? "" : " WHERE " + string.Join(" AND ", conditions);
            return _dbConnectionInfo.RunNow(conUser, con => new FunctionResponse { status = "ok", result = con.Query<Scheme>(SchemeQuery + where + " ORDER BY [SchemeName]", param) });
        }

        /// <summary>
        /// A page of items (MENUITEM, TYPE "A") to pick for a scheme; seperateTag, where given, keeps
        /// the items of that group (PARENT).
        /// </summary>
        public Task<FunctionResponse> getMenuitemPagedListForScheme(ConnectingUser conUser, string seperateTag, int currentPage, int maxResultCount, string sort, string filters, object param)
        {
            string query = "SELECT [MCODE], [MENUCODE], [DESCA], [PARENT], [RATE_A], [MRP], [BASEUNIT] FROM [dbo].[MENUITEM] WHERE [TYPE] = 'A'";
            if (!string.IsNullOrEmpty(seperateTag))
                query += " AND [PARENT] = @seperateTag";
            return _dbConnectionInfo.getPagedList(conUser, query, currentPage, maxResultCount, sort, filters, "DESCA", new { seperateTag });
        }

        /// <summary>
        /// Saves the lines of one combo: a ComboId of 0 or none makes a new combo, else its lines are
        /// replaced. result2 is the ComboId.
        /// </summary>
        public Task<FunctionResponse> SavecomboList(ConnectingUser conUser, IEnumerable<Scheme> param)
        {
            var lines = param?.ToList() ?? new List<Scheme>();
            if (lines.Count == 0)
                return Task.FromResult(new FunctionResponse { status = "error", result = "No combo items to save" });
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                con.Open();
                using (var tran = con.BeginTransaction())
                {
                    int comboId = lines[0].ComboId ?? 0;
                    if (comboId == 0)
                        comboId = await con.ExecuteScalarAsync<int>("SELECT ISNULL(MAX([ComboId]), 0) + 1 FROM [dbo].[SCHEMECOMBO]", transaction: tran);
                    else
                        await con.ExecuteAsync("DELETE FROM [dbo].[SCHEMECOMBO] WHERE [ComboId] = @comboId", new { comboId }, tran);
                    foreach (var line in lines)
                        await con.ExecuteAsync("INSERT INTO [dbo].[SCHEMECOMBO] ([ComboId], [ComboName], [MCODE], [Quantity], [Rate], [Discount]) VALUES (@comboId, @ComboName, @MCODE, @Quantity, @Rate, @Discount)",
                            new { comboId, ComboName = line.ComboName ?? lines[0].ComboName, line.MCODE, line.Quantity, line.Rate, line.Discount }, tran);
                    tran.Commit();
                    return new FunctionResponse { status = "ok", result = "Combo saved", result2 = comboId };
                }
            });
        }

        /// <summary>
        /// The lines of the combo that queryObj ({ data: { ComboId } } or the bare { ComboId }) names.
        /// </summary>
        public FunctionResponse getComboList(ConnectingUser conUser, object queryObj)
        {
            return _dbConnectionInfo.RunNow(conUser, con => new FunctionResponse
            {
                status = "ok",
                result = con.Query("SELECT [ComboId], [ComboName], [MCODE], [Quantity], [Rate], [Discount] FROM [dbo].[SCHEMECOMBO] WHERE [ComboId] = @ComboId", new { ComboId = RequestBody.Value(queryObj, "ComboId") })
            });
        }

        /// <summary>
        /// The combos, one row each: ComboId, ComboName and the number of items.
        /// </summary>
        public FunctionResponse GETcombolist(ConnectingUser conUser)
        {
            return _dbConnectionInfo.RunNow(conUser, con => new FunctionResponse
            {
                status = "ok",
                result = con.Query("SELECT [ComboId], MAX([ComboName]) AS ComboName, COUNT(*) AS ItemCount FROM [dbo].[SCHEMECOMBO] GROUP BY [ComboId] ORDER BY [ComboId]")
            });
        }

        /// <summary>
        /// The items of a combo with their names: queryObj is { data: { ComboId } } or the bare { ComboId }.
        /// </summary>
        public FunctionResponse getItemFromComboId(ConnectingUser conUser, object queryObj)
        {
            return _dbConnectionInfo.RunNow(conUser, con => new FunctionResponse
            {
                status = "ok",
                result = con.Query("SELECT c.[MCODE], m.[DESCA], m.[MENUCODE], c.[Quantity], c.[Rate], c.[Discount] FROM [dbo].[SCHEMECOMBO] c LEFT JOIN [dbo].[MENUITEM] m ON m.[MCODE] = c.[MCODE] WHERE c.[ComboId] = @ComboId", new { ComboId = RequestBody.Value(queryObj, "ComboId") })
            });
        }
    }
}
