using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using ERPServerLibrary;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ImsPosLibraryCore.Models
{
    /// <summary>
    /// The shared save helpers: a request body { mode, data } is inserted ("add") or updated
    /// (any other mode) in a table, with the SQL built from the record's fields and every value
    /// sent as a parameter; and the paged list (getPagedList) that every paged route shares.
    /// </summary>
    public class DbConnectionInfo
    {
        public ConnectingUser GetUserConnection(ConnectingUser user)
        {
            return user;
        }

        public string GetConnectionString(ConnectingUser user)
        {
            return user?.userConnectionString;
        }

        public Task<FunctionResponse> SaveInDatabase(ConnectingUser conuser, dynamic bodyObj, string tableName, string PkField, string FormName)
        {
            JObject body = bodyObj == null ? new JObject() : JObject.FromObject(bodyObj);
            object data = body["data"] as JObject;
            return Save(conuser, (string)body["mode"], data, tableName, PkField, FormName);
        }

        public Task<FunctionResponse> SaveInDatabase<T>(ConnectingUser conuser, FunctionRequest<T> bodyObj, string tableName, string PkField, string FormName)
        {
            return Save(conuser, bodyObj?.mode, bodyObj == null ? null : bodyObj.data, tableName, PkField, FormName);
        }

        private Task<FunctionResponse> Save(ConnectingUser conuser, string mode, object data, string tableName, string PkField, string FormName)
        {
            if (data == null)
                return Task.FromResult(new FunctionResponse { status = "error", result = "No data to save in " + FormName });
            return string.Equals(mode, "add", StringComparison.OrdinalIgnoreCase)
                ? InsertInDatabase(conuser, data, tableName, PkField, FormName)
                : UpdateInDatabase(conuser, data, tableName, PkField, FormName);
        }

        public Task<FunctionResponse> InsertInDatabase(ConnectingUser conuser, object param, string tableName, string pkField, string FormName)
        {
            return Run(conuser, async con =>
            {
                var values = Values(param, false);
                object key = values.TryGetValue(pkField ?? "", out var k) ? k : null;
                if (key == null || (key is string s && s == "") || (key is IConvertible && !(key is string) && Convert.ToDecimal(key) == 0))
                {
                    values.Remove(pkField ?? "");
                    key = null;
                }
                string sql = InsertSql(values.Keys, tableName) + (key == null ? "; SELECT SCOPE_IDENTITY()" : "");
                var newKey = await con.ExecuteScalarAsync<object>(sql, new DynamicParameters(values));
                return new FunctionResponse { status = "ok", result = FormName + " saved", result2 = key ?? newKey };
            });
        }

        public Task<FunctionResponse> UpdateInDatabase(ConnectingUser conuser, object param, string tableName, string PkField, string FormName)
        {
            return Run(conuser, async con =>
            {
                var values = Values(param, false);
                int rows = await con.ExecuteAsync(UpdateSql(values.Keys, PkField, tableName), new DynamicParameters(values));
                if (rows == 0)
                    return new FunctionResponse { status = "error", result = FormName + " not found" };
                return new FunctionResponse { status = "ok", result = FormName + " updated", result2 = values[PkField] };
            });
        }

        /// <summary>
        /// The rows of sql as an "ok" answer; an exception is an "error" answer, as Run gives it.
        /// </summary>
        public Task<FunctionResponse> getList(ConnectingUser conuser, string sql, object param = null)
        {
            return getList<dynamic>(conuser, sql, param);
        }

        public Task<FunctionResponse> getList<T>(ConnectingUser conuser, string sql, object param = null)
        {
            return Run(conuser, async con => new FunctionResponse { status = "ok", result = (await con.QueryAsync<T>(sql, param)).ToList() });
        }

        /// <summary>
        /// The rows of sql as an "ok" answer: a DataSet of one table named tableName (a workbook's sheet).
        /// </summary>
        public Task<FunctionResponse> getDataSet(ConnectingUser conuser, string tableName, string sql, object param = null)
        {
            return Run(conuser, async con =>
            {
                var table = new DataTable(tableName);
                using (var reader = await con.ExecuteReaderAsync(sql, param))
                    table.Load(reader);
                var set = new DataSet();
                set.Tables.Add(table);
                return new FunctionResponse { status = "ok", result = set };
            });
        }

        /// <summary>
        /// The first row of sql as an "ok" answer, else an "error" answer with notFound.
        /// </summary>
        public Task<FunctionResponse> getRecord<T>(ConnectingUser conuser, string sql, object param, string notFound)
        {
            return Run(conuser, async con =>
            {
                var row = await con.QueryFirstOrDefaultAsync<T>(sql, param);
                return row == null ? new FunctionResponse { status = "error", result = notFound } : new FunctionResponse { status = "ok", result = row };
            });
        }

        /// <summary>
        /// SaveInDatabase for a record that keeps who saved it and when: STAMP is now, and the user
        /// is CreateBy on "add", else UpdatedBy.
        /// </summary>
        public Task<FunctionResponse> SaveStamped<T>(ConnectingUser conuser, FunctionRequest<T> bodyObj, string tableName, string PkField, string FormName)
        {
            if (bodyObj != null && bodyObj.data != null)
            {
                typeof(T).GetProperty("STAMP").SetValue(bodyObj.data, DateTime.Now);
                bool add = string.Equals(bodyObj.mode, "add", StringComparison.OrdinalIgnoreCase);
                typeof(T).GetProperty(add ? "CreateBy" : "UpdatedBy").SetValue(bodyObj.data, conuser.user);
            }
            return SaveInDatabase(conuser, bodyObj, tableName, PkField, FormName);
        }

        /// <summary>
        /// Runs work on a connection to the user's company database; an exception becomes an
        /// error answer with its message, as the data-access classes answer.
        /// </summary>
        public async Task<FunctionResponse> Run(ConnectingUser conuser, Func<SqlConnection, Task<FunctionResponse>> work)
        {
            try
            {
                using (var con = new SqlConnection(conuser.userConnectionString))
                {
                    return await work(con);
                }
            }
            catch (Exception ex)
            {
                return new FunctionResponse { status = "error", result = ex.Message };
            }
        }

        /// <summary>The synchronous form of Run, for the callers that do not await.</summary>
        public FunctionResponse RunNow(ConnectingUser conuser, Func<SqlConnection, FunctionResponse> work)
        {
            try
            {
                using (var con = new SqlConnection(conuser.userConnectionString))
                {
                    return work(con);
                }
            }
            catch (Exception ex)
            {
                return new FunctionResponse { status = "error", result = ex.Message };
            }
        }

        public string getInsertStrings(object param, string tableName)
        {
            return InsertSql(Values(param, false).Keys, tableName);
        }

        public string getInsertStringsTyped(object param, string tableName)
        {
            return InsertSql(Values(param, true).Keys, tableName);
        }

        public string getUpdateStrings(object param, string IdField, string tableName)
        {
            return UpdateSql(Values(param, false).Keys, IdField, tableName);
        }

        public string getUpdateStringsTyped(object param, string IdField, string tableName)
        {
            return UpdateSql(Values(param, true).Keys, IdField, tableName);
        }

        /// <summary>
        /// The condition that keeps the vouchers of one type.
        /// </summary>
        public string generateWhereClause(VoucherTypeClass qString)
        {
            return qString == null ? "" : " WHERE VoucherType = '" + qString.VoucherType + "'";
        }

        /// <summary>
        /// An ORDER BY from "FIELD", "FIELD desc" or "-FIELD", comma separated; names that are
        /// not plain column names are left out.
        /// </summary>
        public string generateOrderByClause(dynamic qString)
        {
            string sort = qString?.ToString();
            if (string.IsNullOrWhiteSpace(sort))
                return "";
            var parts = new List<string>();
            foreach (var item in sort.Split(','))
            {
                var words = item.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                    continue;
                bool desc = words[0].StartsWith("-") || (words.Length > 1 && words[1].Equals("desc", StringComparison.OrdinalIgnoreCase));
                string field = words[0].TrimStart('-', '+');
                if (IsPlainName(field))
                    parts.Add("[" + field + "]" + (desc ? " DESC" : " ASC"));
            }
            return parts.Count == 0 ? "" : " ORDER BY " + string.Join(", ", parts);
        }

        /// <summary>
        /// One page of the rows of sqlQuery (a SELECT without ORDER BY; param holds its values).
        /// filters is a JSON list of { "field", "operator", "value" }: operator "eq" (the default),
        /// "contains" or "startswith". sort is as generateOrderByClause reads it, else
        /// defaultSortingField. currentPage counts from 1; a maxResultCount of 0 gives every row.
        /// The result is { totalCount, items }.
        /// </summary>
        public Task<FunctionResponse> getPagedList(ConnectingUser conuser, string sqlQuery, int currentPage, int maxResultCount, string sort, string filters, string defaultSortingField, object param = null)
        {
            return Run(conuser, async con =>
            {
                var parameters = new DynamicParameters(param);
                var conditions = new List<string>();
                foreach (var filter in JsonConvert.DeserializeObject<List<Filter>>(filters ?? "") ?? new List<Filter>())
                {
                    if (!IsPlainName(filter.field))
                        return new FunctionResponse { status = "error", result = "Invalid filter field " + filter.field };
                    string name = "filter" + conditions.Count;
                    switch ((filter.@operator ?? "eq").ToLowerInvariant())
                    {
                        case "eq": parameters.Add(name, filter.value); conditions.Add("[" + filter.field + "] = @" + name); break;
                        case "contains": parameters.Add(name, "%" + filter.value + "%"); conditions.Add("[" + filter.field + "] LIKE @" + name); break;
                        case "startswith": parameters.Add(name, filter.value + "%"); conditions.Add("[" + filter.field + "] LIKE @" + name); break;
                        default: return new FunctionResponse { status = "error", result = "Invalid filter operator " + filter.@operator };
                    }
                }
                string from = " FROM (" + sqlQuery + ") AS PagedQuery" + (conditions.Count == 0 ? "" : " WHERE " + string.Join(" AND ", conditions));
                string orderBy = generateOrderByClause(sort);
                if (orderBy == "")
                    orderBy = generateOrderByClause(defaultSortingField);
                parameters.Add("pageSkip", (Math.Max(currentPage, 1) - 1) * maxResultCount);
                parameters.Add("pageTake", maxResultCount);
                int totalCount = await con.ExecuteScalarAsync<int>("SELECT COUNT(*)" + from, parameters);
                var items = await con.QueryAsync("SELECT *" + from + orderBy + (maxResultCount > 0 ? " OFFSET @pageSkip ROWS FETCH NEXT @pageTake ROWS ONLY" : ""), parameters);
                return new FunctionResponse { status = "ok", result = new { totalCount, items } };
            });
        }

        private static bool IsPlainName(string name)
        {
            return !string.IsNullOrEmpty(name) && name.All(c => char.IsLetterOrDigit(c) || c == '_');
        }

        private static string InsertSql(IEnumerable<string> fields, string tableName)
        {
            return $"INSERT INTO {tableName} ({string.Join(", ", fields.Select(f => "[" + f + "]"))}) VALUES ({string.Join(", ", fields.Select(f => "@" + f))})";
        }

        private static string UpdateSql(IEnumerable<string> fields, string IdField, string tableName)
        {
            return $"UPDATE {tableName} SET {string.Join(", ", fields.Where(f => !f.Equals(IdField, StringComparison.OrdinalIgnoreCase)).Select(f => "[" + f + "]=@" + f))} WHERE [{IdField}]=@{IdField}";
        }

        /// <summary>
        /// The record's simple fields by name, in any case as SQL Server's names are: a JSON
        /// object's values, or a class's properties. Typed keeps the properties that are null too.
        /// </summary>
        private static Dictionary<string, object> Values(object param, bool typed)
        {
            var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            if (param is JObject jo)
            {
                foreach (var p in jo.Properties())
                    if (p.Value is JValue v && (typed || v.Value != null))
                        values[IsPlainName(p.Name) ? p.Name : throw new ArgumentException("Invalid field name " + p.Name)] = v.Value;
                return values;
            }
            foreach (var p in param.GetType().GetProperties())
            {
                var type = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                if (!(type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(Guid)) || p.GetIndexParameters().Length > 0)
                    continue;
                var value = p.GetValue(param);
                if (typed || value != null)
                    values[p.Name] = value;
            }
            return values;
        }
    }
}
