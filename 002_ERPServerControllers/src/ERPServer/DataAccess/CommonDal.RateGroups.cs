using Dapper;
using ImsPosLibraryCore.Models;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Rate groups (table RATEGROUP, key RateGroupID) and the plain look-up of one row by its fields.
    /// </summary>
    public partial class CommonDal
    {
        /// <summary>The rows of a table; the two flags of the one caller ask for nothing beyond the plain list.</summary>
        public Task<FunctionResponse> getItemList(ConnectingUser user, string tableName, string columns, VoucherTypeClass voucherType, dynamic OrderBy, bool isList, bool isAll)
        {
            return getItemList(user, tableName, columns, voucherType, (object)OrderBy);
        }

        /// <summary>The first row of the table whose columns hold the body's values (its data, or the body itself).</summary>
        public FunctionResponse getItem(ConnectingUser user, object queryObj, string tableName, string columns)
        {
            JToken body = queryObj == null ? new JObject() : JToken.FromObject(queryObj);
            var data = (body["data"] as JObject) ?? (body as JObject) ?? new JObject();
            var values = data.Properties().Where(p => p.Value is JValue).ToDictionary(p => p.Name, p => ((JValue)p.Value).Value);
            if (values.Count == 0 || values.Keys.Any(k => !k.All(c => char.IsLetterOrDigit(c) || c == '_')))
                return Error("Invalid query");
            string where = string.Join(" AND ", values.Keys.Select(k => "[" + k + "] = @" + k));
            return _dbConnectionInfo.RunNow(user, con =>
            {
                var row = con.QueryFirstOrDefault("SELECT " + columns + " FROM " + tableName + " WHERE " + where, new DynamicParameters(values));
                return row == null ? Error(tableName + " not found") : Ok(row);
            });
        }

        public Task<FunctionResponse> saveRateGroup(ConnectingUser user, FunctionRequest<RateGroup> param)
        {
            return _dbConnectionInfo.SaveInDatabase(user, param, "RATEGROUP", "RateGroupID", "Rate group");
        }

        public Task<FunctionResponse> getAllRateGroupList(ConnectingUser user)
        {
            return _dbConnectionInfo.getList<RateGroup>(user, "SELECT RateGroupID, RateGroupName, DIVISION FROM RATEGROUP ORDER BY RateGroupName");
        }

        public Task<FunctionResponse> getRateGroupByID(ConnectingUser user, FunctionRequest<RateGroupID> queryObj)
        {
            return _dbConnectionInfo.Run(user, async con =>
            {
                var group = await con.QueryFirstOrDefaultAsync<RateGroup>("SELECT RateGroupID, RateGroupName, DIVISION FROM RATEGROUP WHERE RateGroupID = @id", new { id = queryObj?.data?.RATEGROUPID });
                return group == null ? Error("Rate group not found") : Ok(group);
            });
        }

        /// <summary>Deletes a rate group.</summary>
        public Task<FunctionResponse> deleteCategoryMaster(ConnectingUser user, FunctionRequest<RateGroup> param)
        {
            return _dbConnectionInfo.Run(user, async con =>
            {
                int rows = await con.ExecuteAsync("DELETE FROM RATEGROUP WHERE RateGroupID = @id", new { id = param?.data?.RateGroupID });
                return rows == 0 ? Error("Rate group not found") : Ok("Rate group deleted");
            });
        }

        /// <summary>The rate groups of the division, which the report names to choose from.</summary>
        public Task<FunctionResponse> GetRateGroupReportList(ConnectingUser user, string REPORTNAME, string DIVISION)
        {
            return _dbConnectionInfo.getList<RateGroup>(user,
                "SELECT RateGroupID, RateGroupName, DIVISION FROM RATEGROUP WHERE DIVISION = @DIVISION ORDER BY RateGroupName", new { DIVISION });
        }
    }
}
