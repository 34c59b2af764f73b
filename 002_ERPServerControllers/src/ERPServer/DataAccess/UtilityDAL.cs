/*
 * Reads and saves transporters, distributors, divisions, customer-item mappings and purchase-order
 * delivery, running each statement on the caller's database through DbConnectionInfo. Request
 * bodies arrive as plain objects and are read through Json.NET, several of them accepting fields
 * either bare or under "data". The mapping save wraps its delete and insert in one transaction,
 * while the delivery update runs each order's update on its own.
 */
using Dapper;
using ERPServer.Models.Dto;
using ImsPosLibraryCore.Models;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Transporters (table Transporter_Master, key TRANSPORTERID), distributors (the companies of
    /// ORG_TYPE "distributor"), verticals (the divisions), the items a distributor's customers are
    /// mapped to (CUSTOMERITEMMAPPING), and the delivery of purchase orders (RMD_ORDERMAIN).
    /// </summary>
    public class UtilityDAL
    {
        private const string TransporterQuery = "SELECT [TRANSPORTERID], [NAME], [PHONE], [TRANSMODE], [ADDRESS], [AREA], [EMAIL], [PANNO], [STATUS], [COMPANYID], [CreateBy], [UpdatedBy], [STAMP] FROM [dbo].[Transporter_Master]";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public UtilityDAL(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        public Task<FunctionResponse> getAllTransporter(ConnectingUser conUser, int currentPage, int maxResultCount, string sort, string filters)
        {
            return _dbConnectionInfo.getPagedList(conUser, TransporterQuery, currentPage, maxResultCount, sort, filters, "NAME");
        }

        /// <summary>
        /// queryObj is { data: { TRANSPORTERID } }.
        /// </summary>
        public Task<FunctionResponse> getTransporter(ConnectingUser conUser, object queryObj)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // A body without data leaves data null, so the ID is sent as NULL and the lookup
                // ends in "Transporter not found"; a numeric ID such as 5 is sent as the text "5".
                var data = JObject.FromObject(queryObj)["data"];
                var transporter = await con.QueryFirstOrDefaultAsync<UtilityDto>(TransporterQuery + " WHERE [TRANSPORTERID] = @TRANSPORTERID", new { TRANSPORTERID = (string)data?["TRANSPORTERID"] });
                if (transporter == null)
                    return new FunctionResponse { status = "error", result = "Transporter not found" };
                return new FunctionResponse { status = "ok", result = transporter };
            });
        }

        /// <summary>
        /// Saves the transporter, stamped with the time and the user who added or edited it.
        /// </summary>
        public Task<FunctionResponse> saveTransporter(ConnectingUser conUser, FunctionRequest<UtilityDto> param)
        {
            return _dbConnectionInfo.SaveStamped(conUser, param, "[dbo].[Transporter_Master]", "TRANSPORTERID", "Transporter");
        }

        public Task<FunctionResponse> getDistributorPagedList(ConnectingUser conUser, int currentPage, int maxResultCount, string sort, string filters)
        {
            // The organisation type goes in as a parameter through the helper's last argument, so
            // only distributor rows of COMPANY are paged.
            return _dbConnectionInfo.getPagedList(conUser, "SELECT [COMPANYID], [NAME], [INITIAL], [ADDRESS], [TELA], [VATNO] FROM [dbo].[COMPANY] WHERE [ORG_TYPE] = @orgType", currentPage, maxResultCount, sort, filters, "NAME", new { orgType = "distributor" });
        }

        public Task<FunctionResponse> getVerticals(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList(conUser, "SELECT [INITIAL], [NAME] FROM [dbo].[DIVISION] ORDER BY [NAME]");
        }

        /// <summary>
        /// queryObj is { DBCODE }: the distributor whose mappings are read.
        /// </summary>
        public Task<FunctionResponse> getCustomerItemMappingForDistributor(ConnectingUser conUser, object queryObj)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                var body = JObject.FromObject(queryObj);
                // Both { DBCODE: "D1" } and { data: { DBCODE: "D1" } } read D1; when data is
                // missing or is not an object, the top level is read.
                var data = body["data"] as JObject ?? body;
                var rows = await con.QueryAsync<CustomerItemMappingList>("SELECT [DBCODE], [SDCODE], [BrandId] FROM [dbo].[CUSTOMERITEMMAPPING] WHERE [DBCODE] = @DBCODE ORDER BY [SDCODE], [BrandId]", new { DBCODE = (string)data["DBCODE"] });
                return new FunctionResponse { status = "ok", result = rows };
            });
        }

        /// <summary>
        /// saveObj is the list of mappings (or { data: list }): each distributor named in it gets
        /// exactly these mappings in place of the ones it had.
        /// </summary>
        public Task<FunctionResponse> SaveCustomerItemMapping(ConnectingUser conUser, object saveObj)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                var token = saveObj == null ? null : JToken.FromObject(saveObj);
                // A null body, a missing list or an empty one ends in an error before any row is
                // touched.
                var rows = ((token as JObject)?["data"] ?? token)?.ToObject<List<CustomerItemMappingList>>();
                if (rows == null || rows.Count == 0)
                    return new FunctionResponse { status = "error", result = "No customer item mapping to save" };
                con.Open();
                using (var tran = con.BeginTransaction())
                {
                    // Dapper runs the DELETE once per element, and Distinct compares the anonymous
                    // objects by value. So rows D1/S1, D1/S2 and D2/S3 delete D1 and D2 once each,
                    // then insert three rows, and distributors absent from the list keep their
                    // mappings.
                    await con.ExecuteAsync("DELETE FROM [dbo].[CUSTOMERITEMMAPPING] WHERE [DBCODE] = @DBCODE", rows.Select(r => new { r.DBCODE }).Distinct(), tran);
                    await con.ExecuteAsync("INSERT INTO [dbo].[CUSTOMERITEMMAPPING] ([DBCODE], [SDCODE], [BrandId]) VALUES (@DBCODE, @SDCODE, @BrandId)", rows, tran);
                    // Nothing is written until Commit; an exception before it rolls back on
                    // dispose and leaves the old mappings.
                    tran.Commit();
                }
                return new FunctionResponse { status = "ok", result = "Customer item mapping saved" };
            });
        }

        /// <summary>
        /// One page of the purchase orders; filterObj may hold FROMDATE and TODATE (the order
        /// date's range) and DELIVERED (0 or 1).
        /// </summary>
        public Task<FunctionResponse> getPoList(ConnectingUser conUser, object filterObj, int currentPage, int maxResultCount, string sort, string filters)
        {
            // A null filter object becomes an empty one, so every purchase order is paged.
            var body = filterObj == null ? new JObject() : JObject.FromObject(filterObj);
            // WHERE 1 = 1 lets each filter below start with AND, whichever filters are present.
            string sql = "SELECT [VCHRNO], [TRNDATE], ISNULL([DELIVERED], 0) AS DELIVERED FROM [dbo].[RMD_ORDERMAIN] WHERE 1 = 1";
            var param = new DynamicParameters();
            foreach (var (field, condition) in new[] { ("FROMDATE", " AND [TRNDATE] >= @FROMDATE"), ("TODATE", " AND [TRNDATE] <= @TODATE"), ("DELIVERED", " AND ISNULL([DELIVERED], 0) = @DELIVERED") })
            {
                var value = body[field];
                // A missing or JSON null field is skipped, but DELIVERED 0 is a value and selects
                // undelivered orders, with ISNULL counting a NULL DELIVERED as 0.
                if (value == null || value.Type == JTokenType.Null)
                    continue;
                sql += condition;
                // DELIVERED is cast to int and the dates to DateTime; the cast to object gives the
                // two branches a common type.
                param.Add(field, field == "DELIVERED" ? (object)(int)value : (DateTime)value);
            }
            return _dbConnectionInfo.getPagedList(conUser, sql, currentPage, maxResultCount, sort, filters, "TRNDATE", param);
        }

        /// <summary>
        /// Marks the purchase orders delivered.
        /// </summary>
        public Task<FunctionResponse> savepodelivery(ConnectingUser conUser, List<string> vchrnos)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // Dapper runs the UPDATE once per number and sums the rows changed, with no
                // transaction. For A, B and an unknown X it reports 2, and an order already
                // delivered still counts. A null or empty list changes nothing and gives "Purchase
                // order not found".
                int rows = await con.ExecuteAsync("UPDATE [dbo].[RMD_ORDERMAIN] SET [DELIVERED] = 1 WHERE [VCHRNO] = @VCHRNO", (vchrnos ?? new List<string>()).Select(v => new { VCHRNO = v }));
                if (rows == 0)
                    return new FunctionResponse { status = "error", result = "Purchase order not found" };
                return new FunctionResponse { status = "ok", result = rows + " purchase order(s) delivered" };
            });
        }
    }
}
