using Dapper;
using ImsPosLibraryCore.Models;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// What the voucher data-access classes share: the record of a request body, a voucher saved
    /// as a header and its lines (ProdList), and a voucher read back with its lines.
    /// </summary>
    internal static class VoucherStore
    {
        /// <summary>
        /// The body's "data" object, else the body itself.
        /// </summary>
        public static JObject Data(object body)
        {
            JObject jo = body == null ? new JObject() : JObject.FromObject(body);
            return jo["data"] as JObject ?? jo;
        }

        /// <summary>
        /// Saves a new voucher: the header's simple fields in mainTable and each line of ProdList in
        /// prodTable, numbered prefix + n + "-" + division + "-" + fiscal year (the company's,
        /// unless the header gives them). result2 is the voucher number.
        /// </summary>
        public static async Task<FunctionResponse> Save(DbConnectionInfo db, SqlConnection con, JObject data, string mainTable, string prodTable, string prefix, string form)
        {
            if (!(data["ProdList"] is JArray lines) || lines.Count == 0)
                return new FunctionResponse { status = "error", result = form + " has no items" };
            con.Open();
            using (var tran = con.BeginTransaction())
            {
                var company = await con.QueryFirstAsync("SELECT TOP 1 [INITIAL], [PhiscalID] FROM [dbo].[COMPANY]", transaction: tran);
                var header = new JObject(data.Properties().Where(p => p.Value is JValue));
                header["DIVISION"] = (string)data["DIVISION"] ?? (string)company.INITIAL;
                header["PhiscalID"] = (string)data["PhiscalID"] ?? (string)company.PhiscalID;
                int count = await con.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM " + mainTable, transaction: tran);
                string vchrno = prefix + (count + 1) + "-" + header["DIVISION"] + "-" + header["PhiscalID"];
                header["VCHRNO"] = vchrno;
                await con.ExecuteAsync(db.getInsertStrings(header, mainTable), Parameters(header), tran);
                foreach (JObject line in lines.OfType<JObject>())
                {
                    line["VCHRNO"] = vchrno;
                    await con.ExecuteAsync(db.getInsertStrings(line, prodTable), Parameters(line), tran);
                }
                tran.Commit();
                return new FunctionResponse { status = "ok", result = form + " saved", result2 = vchrno };
            }
        }

        /// <summary>
        /// The row of mainSql with its lines (prodSql) in ProdList; notFound when there is none.
        /// </summary>
        public static async Task<FunctionResponse> Read(SqlConnection con, string mainSql, string prodSql, object param, string notFound)
        {
            var main = (IDictionary<string, object>)await con.QueryFirstOrDefaultAsync(mainSql, param);
            if (main == null)
                return new FunctionResponse { status = "error", result = notFound };
            main["ProdList"] = await con.QueryAsync(prodSql, param);
            return new FunctionResponse { status = "ok", result = main };
        }

        /// <summary>
        /// The record's values as getInsertStrings names them.
        /// </summary>
        private static DynamicParameters Parameters(JObject record)
        {
            var parameters = new DynamicParameters();
            foreach (var p in record.Properties())
                if (p.Value is JValue v && v.Value != null)
                    parameters.Add(p.Name, v.Value);
            return parameters;
        }
    }
}
