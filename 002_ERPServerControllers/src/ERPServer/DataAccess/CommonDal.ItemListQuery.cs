/*
 * Turns the scalar properties of a query object into equality conditions, binds each value as a
 * numbered parameter, and runs them as one SELECT on the named table. The answer is an anonymous
 * object with a bool status rather than a FunctionResponse.
 */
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
    public partial class CommonDal
    {
        /// <summary>
        /// The rows of a table whose columns equal the query's fields ({ "VoucherType": "JV" }),
        /// as { status (bool), results, message }.
        /// </summary>
        public async Task<object> getItemList(ConnectingUser user, string tableName, object query)
        {
            try
            {
                var parameters = new DynamicParameters();
                var conditions = new List<string>();
                JObject fields = query == null ? new JObject() : JObject.FromObject(query);
                // Only scalar values are used; nested objects and arrays are skipped.
                foreach (var field in fields.Properties().Where(p => p.Value is JValue))
                {
                    // Field names become column names in the SQL, so only letters, digits and
                    // underscores are allowed; any other name throws and ends up as status false.
                    if (!field.Name.All(c => char.IsLetterOrDigit(c) || c == '_'))
                        throw new ArgumentException("Invalid field " + field.Name);
                    parameters.Add("p" + conditions.Count, ((JValue)field.Value).Value);
                    // Example: { "VoucherType": "JV", "Division": "D1" } gives "[VoucherType] =
                    // @p0 AND [Division] = @p1"; the count is read before Add, so each name
                    // matches its parameter.
                    conditions.Add("[" + field.Name + "] = @p" + conditions.Count);
                }
                using (var con = new SqlConnection(user.userConnectionString))
                {
                    // With no conditions, as with a null query, every row of the table is
                    // returned.
                    var results = await con.QueryAsync("SELECT * FROM " + tableName + (conditions.Count == 0 ? "" : " WHERE " + string.Join(" AND ", conditions)), parameters);
                    return new { status = true, results, message = "" };
                }
            }
            catch (Exception ex)
            {
                return new { status = false, results = (object)null, message = ex.Message };
            }
        }
    }
}
