/*
 * Serves the load-chart and delivery-chalan screens over sales vouchers, the TRNMAIN rows whose
 * VCHRNO matches the TI% pattern. A sales voucher stays offered for a load chart until a
 * LOADCHARTVOUCHER row holds it. It stays offered for a chalan until a DELIVERYCHALAN row with
 * CANCELLED = 0 holds it, so cancelling a chalan frees its vouchers again. Saves run inside
 * transactions, and new load charts and chalans take their number from a row count. Request bodies
 * arrive as untyped objects and are read through RequestBody or the private Vouchers parser.
 */
using Dapper;
using ERPServer.Models;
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
    /// Load charts (LOADCHART, key VoucherNumber, with the sales vouchers loaded in LOADCHARTVOUCHER),
    /// delivery chalans (DELIVERYCHALAN: a CHALANNO per row of its vouchers, with a CANCELLED flag)
    /// and the load-sheet vehicles and drivers (VEHICLEINFO). Sales vouchers are the TRNMAIN rows
    /// whose VCHRNO starts with TI; their items are in TRNPROD.
    /// </summary>
    public class LoadChartDAL
    {
        private const string SalesPrefix = "TI%";
        private const string LoadChartQuery = "SELECT [VoucherNumber], [Vechicleno], [DriverName], [DriverlicNo], [SalesManName], [RouteNo], [TRNDATE] FROM [dbo].[LOADCHART]";
        /// <summary>
        /// The LEFT JOIN keeps a voucher whose party has no RMD_ACLIST row, with a null Address and
        /// Phone. The NOT IN drops every voucher already on any load chart. It has no ORDER BY:
        /// getVoucherInfoForLoadChart appends one, and getLoadChartCustomerPagedList nests the
        /// query as a subquery.
        /// </summary>
        private const string VouchersToLoadQuery = "SELECT M.[VCHRNO] AS SalesVoucherNumber, M.[TRNDATE], M.[BILLTO] AS ClientName, A.[ADDRESS] AS Address, A.[MOBILE] AS Phone, M.[PARAC], M.[NETAMNT] FROM [dbo].[TRNMAIN] M LEFT JOIN [dbo].[RMD_ACLIST] A ON A.[ACID] = M.[PARAC] WHERE M.[VCHRNO] LIKE @SalesPrefix AND M.[VCHRNO] NOT IN (SELECT [SalesVoucherNumber] FROM [dbo].[LOADCHARTVOUCHER])";
        /// <summary>
        /// Aliases match SalesVoucherItem, which both load-chart and chalan item lookups map to.
        /// SalesVoucherNumber is the key used to hand each item to its voucher.
        /// </summary>
        private const string ItemQuery = "SELECT [VCHRNO] AS SalesVoucherNumber, [MCODE] AS ItemCode, [QUANTITY] AS Quantity, [AMOUNT] AS Amount FROM [dbo].[TRNPROD]";
        private const string VehicleInfoQuery = "SELECT [VehicleNumber], [DriverName], [DriverLicenseNumber], [Transporter] FROM [dbo].[VEHICLEINFO]";
        /// <summary>
        /// The LEFT JOIN keeps a chalan row whose voucher is missing from TRNMAIN, with null party
        /// fields. Cancelled rows are not filtered out here.
        /// </summary>
        private const string ChalanVoucherQuery = "SELECT D.[CHALANNO], D.[REFBILL], D.[VCHRNO], D.[TRNDATE], D.[CANCELLED], M.[BILLTO], M.[PARAC], M.[NETAMNT] FROM [dbo].[DELIVERYCHALAN] D LEFT JOIN [dbo].[TRNMAIN] M ON M.[VCHRNO] = D.[VCHRNO]";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public LoadChartDAL(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        public Task<FunctionResponse> getLoadChartList(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList(conUser, LoadChartQuery + " ORDER BY [VoucherNumber]");
        }

        /// <summary>
        /// The sales vouchers that no load chart holds yet.
        /// </summary>
        public Task<FunctionResponse> getVoucherInfoForLoadChart(ConnectingUser conUser)
        {
            // Same set as getLoadChartVoucherPagedList, but all rows at once, ordered by voucher
            // number.
            return _dbConnectionInfo.getList(conUser, VouchersToLoadQuery + " ORDER BY M.[VCHRNO]", new { SalesPrefix });
        }

        public Task<FunctionResponse> getVoucherItemsForLoadChart(ConnectingUser conUser, string voucherNo)
        {
            return _dbConnectionInfo.getList<SalesVoucherItem>(conUser, ItemQuery + " WHERE [VCHRNO] = @voucherNo", new { voucherNo });
        }

        public Task<FunctionResponse> getLoadChartVoucherPagedList(ConnectingUser conUser, PagedQueryRequestDto query)
        {
            // A null request becomes a default one so the page, size, sort and filter reads below
            // do not fail.
            query ??= new PagedQueryRequestDto();
            return _dbConnectionInfo.getPagedList(conUser, VouchersToLoadQuery, query.currentPage, query.maxResultCount, query.sort, query.filters, "SalesVoucherNumber", new { SalesPrefix });
        }

        /// <summary>
        /// The parties of the sales vouchers that no load chart holds yet.
        /// </summary>
        public Task<FunctionResponse> getLoadChartCustomerPagedList(ConnectingUser conUser, PagedQueryRequestDto query)
        {
            query ??= new PagedQueryRequestDto();
            // The pending-voucher query is nested as a derived table, so a party shows once
            // however many of its vouchers wait to be loaded.
            return _dbConnectionInfo.getPagedList(conUser, "SELECT [ACID], [ACNAME], [ADDRESS], [MOBILE] FROM [dbo].[RMD_ACLIST] WHERE [ACID] IN (SELECT [PARAC] FROM (" + VouchersToLoadQuery + ") AS ToLoad)",
                query.currentPage, query.maxResultCount, query.sort, query.filters, "ACNAME", new { SalesPrefix });
        }

        /// <summary>
        /// queryObj is { data: { VoucherNumber } } or the bare { VoucherNumber }: the load chart with
        /// its vouchers and their items.
        /// </summary>
        public Task<FunctionResponse> getLoadChart(ConnectingUser conUser, object queryObj)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // The header is read first; without it the method stops before the two child
                // queries.
                var chart = await con.QueryFirstOrDefaultAsync<LoadChartDto>(LoadChartQuery + " WHERE [VoucherNumber] = @VoucherNumber", new { VoucherNumber = RequestBody.Value(queryObj, "VoucherNumber") });
                if (chart == null)
                    return new FunctionResponse { status = "error", result = "Load chart not found" };
                chart.SalesVoucher = (await con.QueryAsync<SalesVouchers>("SELECT [SalesVoucherNumber], [ClientName], [Address], [Phone] FROM [dbo].[LOADCHARTVOUCHER] WHERE [VoucherNumber] = @VoucherNumber ORDER BY [SalesVoucherNumber]", new { chart.VoucherNumber })).ToList();
                // Items of all the chart's vouchers come in one query and are grouped in memory
                // below, instead of one query per voucher.
                var items = (await con.QueryAsync<SalesVoucherItem>(ItemQuery + " WHERE [VCHRNO] IN (SELECT [SalesVoucherNumber] FROM [dbo].[LOADCHARTVOUCHER] WHERE [VoucherNumber] = @VoucherNumber)", new { chart.VoucherNumber })).ToList();
                // A voucher with no TRNPROD rows gets an empty list, not null.
                foreach (var voucher in chart.SalesVoucher)
                    voucher.SalesVoucherItem = items.Where(i => i.SalesVoucherNumber == voucher.SalesVoucherNumber).ToList();
                return new FunctionResponse { status = "ok", result = chart };
            });
        }

        /// <summary>
        /// mode "add" saves a new load chart (numbered LC1, LC2 ... when VoucherNumber is empty);
        /// another mode replaces the one of that VoucherNumber. Its vouchers replace those saved before.
        /// </summary>
        public Task<FunctionResponse> saveLoadChartInfo(ConnectingUser conUser, FunctionRequest<LoadChartDto> param)
        {
            var chart = param?.data;
            if (chart == null)
                return Task.FromResult(new FunctionResponse { status = "error", result = "No load chart to save" });
            // Any mode other than "add", in any letter case, is treated as an update.
            bool add = string.Equals(param.mode, "add", StringComparison.OrdinalIgnoreCase);
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                con.Open();
                using (var tran = con.BeginTransaction())
                {
                    // With 4 rows in LOADCHART the new chart is LC5. The count runs inside the
                    // transaction, and a VoucherNumber the caller supplies is kept.
                    if (add && string.IsNullOrEmpty(chart.VoucherNumber))
                        chart.VoucherNumber = "LC" + (await con.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM [dbo].[LOADCHART]", null, tran) + 1);
                    // TRNDATE is set to the server's current time on both insert and update, so an
                    // update also moves the chart's date.
                    var header = new { chart.VoucherNumber, chart.Vechicleno, chart.DriverName, chart.DriverlicNo, chart.SalesManName, chart.RouteNo, TRNDATE = DateTime.Now };
                    if (add)
                        await con.ExecuteAsync(_dbConnectionInfo.getInsertStringsTyped(header, "[dbo].[LOADCHART]"), header, tran);
                    else if (await con.ExecuteAsync(_dbConnectionInfo.getUpdateStringsTyped(header, "VoucherNumber", "[dbo].[LOADCHART]"), header, tran) == 0)
                        return new FunctionResponse { status = "error", result = "Load chart not found" };
                    // The chart's voucher rows are replaced wholesale: all old ones go, then the
                    // list sent is inserted. An empty or null list therefore clears the chart and
                    // frees those vouchers.
                    await con.ExecuteAsync("DELETE FROM [dbo].[LOADCHARTVOUCHER] WHERE [VoucherNumber] = @VoucherNumber", new { chart.VoucherNumber }, tran);
                    foreach (var voucher in chart.SalesVoucher ?? new List<SalesVouchers>())
                        await con.ExecuteAsync("INSERT INTO [dbo].[LOADCHARTVOUCHER] ([VoucherNumber], [SalesVoucherNumber], [ClientName], [Address], [Phone]) VALUES (@VoucherNumber, @SalesVoucherNumber, @ClientName, @Address, @Phone)",
                            new { chart.VoucherNumber, voucher.SalesVoucherNumber, voucher.ClientName, voucher.Address, voucher.Phone }, tran);
                    tran.Commit();
                }
                // result2 returns the voucher number, including one made above by LC numbering.
                return new FunctionResponse { status = "ok", result = "Load chart saved", result2 = chart.VoucherNumber };
            });
        }

        /// <summary>
        /// The voucher numbers that a body names: a bare list, or { vouchers: [...] }, in data or not.
        /// </summary>
        private static List<string> Vouchers(object body)
        {
            // JToken.FromObject turns a typed object or a parsed JSON body into one token shape.
            // ["TI1","TI2"], { vouchers: [...] } and { data: { vouchers: [...] } } all give the
            // same list.
            JToken token = body == null ? null : JToken.FromObject(body);
            if (token is JObject obj)
                token = ((obj["data"] as JObject) ?? obj).GetValue("vouchers", StringComparison.OrdinalIgnoreCase);
            // Elements may be objects with a VCHRNO in any letter case, or bare values: [{ VCHRNO:
            // "TI1" }, "TI2"] gives TI1, TI2. Anything but an array gives an empty list.
            return token is JArray list ? list.Select(v => v is JObject o ? (string)o.GetValue("VCHRNO", StringComparison.OrdinalIgnoreCase) : (string)v).ToList() : new List<string>();
        }

        /// <summary>
        /// The sales vouchers that no live delivery chalan holds, of the party (PARAC) or the salesman
        /// (SALESMANID) that filterObject names, else of all.
        /// </summary>
        public Task<FunctionResponse> loadDeliveryChalan(ConnectingUser conUser, object filterObject)
        {
            // Only live chalans hold a voucher; one whose chalan was cancelled appears again.
            return _dbConnectionInfo.getList(conUser, "SELECT [VCHRNO], [TRNDATE], [BILLTO], [PARAC], [SALESMANID], [NETAMNT] FROM [dbo].[TRNMAIN] WHERE [VCHRNO] LIKE @SalesPrefix"
                + " AND [VCHRNO] NOT IN (SELECT [VCHRNO] FROM [dbo].[DELIVERYCHALAN] WHERE [CANCELLED] = 0)"
                + " AND (@PARAC IS NULL OR [PARAC] = @PARAC) AND (@SALESMANID IS NULL OR [SALESMANID] = @SALESMANID) ORDER BY [VCHRNO]",
                new { SalesPrefix, PARAC = RequestBody.Value(filterObject, "PARAC"), SALESMANID = RequestBody.Value(filterObject, "SALESMANID") });
        }

        /// <summary>
        /// The items of the vouchers that invoiceList names, summed by item.
        /// </summary>
        public Task<FunctionResponse> deliveryChalanItemSummary(ConnectingUser conUser, object invoiceList)
        {
            // Dapper expands @vouchers into one parameter per voucher for the IN list. If TI1
            // holds 2 of item A and TI2 holds 3, A comes back once with Quantity 5.
            return _dbConnectionInfo.getList(conUser, "SELECT [MCODE] AS ItemCode, SUM([QUANTITY]) AS Quantity, SUM([AMOUNT]) AS Amount FROM [dbo].[TRNPROD] WHERE [VCHRNO] IN @vouchers GROUP BY [MCODE] ORDER BY [MCODE]", new { vouchers = Vouchers(invoiceList) });
        }

        /// <summary>
        /// saveData is { REFBILL, vouchers: [...] }: a new chalan, numbered DC1, DC2 ..., of those vouchers.
        /// </summary>
        public Task<FunctionResponse> saveDeliveryChalan(ConnectingUser conUser, object saveData)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                var vouchers = Vouchers(saveData);
                // Nothing is written when the body names no vouchers.
                if (vouchers.Count == 0)
                    return new FunctionResponse { status = "error", result = "No vouchers to put on the delivery chalan" };
                // A bare array has no REFBILL, so the chalan is saved with a null one.
                string REFBILL = saveData is JArray ? null : RequestBody.Value(saveData, "REFBILL");
                con.Open();
                string chalanNo;
                using (var tran = con.BeginTransaction())
                {
                    // Counts distinct chalan numbers, cancelled ones included, since cancelling
                    // only sets a flag: with DC1 to DC3 saved, the next is DC4.
                    chalanNo = "DC" + (await con.ExecuteScalarAsync<int>("SELECT COUNT(DISTINCT [CHALANNO]) FROM [dbo].[DELIVERYCHALAN]", null, tran) + 1);
                    // A chalan is one row per voucher, all sharing chalanNo. Each row is dated by
                    // the database server's GETDATE() and starts live.
                    foreach (var VCHRNO in vouchers)
                        await con.ExecuteAsync("INSERT INTO [dbo].[DELIVERYCHALAN] ([CHALANNO], [REFBILL], [VCHRNO], [TRNDATE], [CANCELLED]) VALUES (@chalanNo, @REFBILL, @VCHRNO, GETDATE(), 0)",
                            new { chalanNo, REFBILL, VCHRNO }, tran);
                    tran.Commit();
                }
                return new FunctionResponse { status = "ok", result = "Delivery chalan saved", result2 = chalanNo };
            });
        }

        /// <summary>
        /// vchrno is { CHALANNO }: the chalan's vouchers, each with its items.
        /// </summary>
        public Task<FunctionResponse> deliveryChalanVoucherWise(ConnectingUser conUser, object vchrno)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                var CHALANNO = RequestBody.Value(vchrno, "CHALANNO");
                // Cancelled chalans are returned too, since neither query checks CANCELLED.
                var vouchers = (await con.QueryAsync(ChalanVoucherQuery + " WHERE D.[CHALANNO] = @CHALANNO ORDER BY D.[VCHRNO]", new { CHALANNO })).ToList();
                if (vouchers.Count == 0)
                    return new FunctionResponse { status = "error", result = "Delivery chalan not found" };
                var items = (await con.QueryAsync<SalesVoucherItem>(ItemQuery + " WHERE [VCHRNO] IN (SELECT [VCHRNO] FROM [dbo].[DELIVERYCHALAN] WHERE [CHALANNO] = @CHALANNO)", new { CHALANNO })).ToList();
                // Each voucher row is paired with the items whose SalesVoucherNumber equals its
                // VCHRNO.
                return new FunctionResponse { status = "ok", result = vouchers.Select(v => new { voucher = v, items = items.Where(i => i.SalesVoucherNumber == (string)v.VCHRNO) }) };
            });
        }

        /// <summary>
        /// cancelObj is { CHALANNO }: the chalan is marked cancelled, which frees its vouchers.
        /// </summary>
        public Task<FunctionResponse> cancelLoadDeliveryChalan(ConnectingUser conUser, object cancelObj)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // The CANCELLED = 0 test makes a second cancel of the same chalan update nothing
                // and report not found.
                int rows = await con.ExecuteAsync("UPDATE [dbo].[DELIVERYCHALAN] SET [CANCELLED] = 1 WHERE [CHALANNO] = @CHALANNO AND [CANCELLED] = 0", new { CHALANNO = RequestBody.Value(cancelObj, "CHALANNO") });
                if (rows == 0)
                    return new FunctionResponse { status = "error", result = "Delivery chalan not found" };
                return new FunctionResponse { status = "ok", result = "Delivery chalan cancelled" };
            });
        }

        /// <summary>
        /// The amounts to collect on the vouchers that listofvoucher names, and their total.
        /// </summary>
        public Task<FunctionResponse> getCollectionSheet(ConnectingUser conUser, object listofvoucher)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                var vouchers = Vouchers(listofvoucher);
                if (vouchers.Count == 0)
                    return new FunctionResponse { status = "error", result = "No vouchers for the collection sheet" };
                var rows = (await con.QueryAsync("SELECT M.[VCHRNO], M.[TRNDATE], M.[BILLTO], M.[PARAC], A.[ACNAME], M.[NETAMNT] FROM [dbo].[TRNMAIN] M LEFT JOIN [dbo].[RMD_ACLIST] A ON A.[ACID] = M.[PARAC] WHERE M.[VCHRNO] IN @vouchers ORDER BY M.[VCHRNO]", new { vouchers })).ToList();
                // result2 is the sum of NETAMNT over the rows, with a null amount counting as 0:
                // 100, null and 50 give 150.
                return new FunctionResponse { status = "ok", result = rows, result2 = rows.Sum(r => (decimal?)r.NETAMNT ?? 0) };
            });
        }

        public Task<FunctionResponse> getTransportDetail(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList(conUser, "SELECT [TRANSPORTERID], [NAME] FROM [dbo].[Transporter_Master] ORDER BY [NAME]");
        }

        public Task<FunctionResponse> getVehicleNoDetail(ConnectingUser conUser)
        {
            // A vehicle can have one VEHICLEINFO row per driver, hence DISTINCT.
            return _dbConnectionInfo.getList(conUser, "SELECT DISTINCT [VehicleNumber] FROM [dbo].[VEHICLEINFO] ORDER BY [VehicleNumber]");
        }

        public Task<FunctionResponse> getDriverNameDetail(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList(conUser, "SELECT DISTINCT [DriverName], [DriverLicenseNumber] FROM [dbo].[VEHICLEINFO] ORDER BY [DriverName]");
        }

        /// <summary>
        /// A page of the sales vouchers of the party or the salesman, to refer to.
        /// </summary>
        public Task<FunctionResponse> getRefbillList(ConnectingUser conUser, int currentPage, int maxResultCount, string sort, string filters, string customerOrSalesmanID)
        {
            // The one id is matched against both the party column and the salesman column.
            return _dbConnectionInfo.getPagedList(conUser, "SELECT [VCHRNO], [TRNDATE], [BILLTO], [PARAC], [SALESMANID], [NETAMNT] FROM [dbo].[TRNMAIN] WHERE [VCHRNO] LIKE @SalesPrefix AND ([PARAC] = @id OR [SALESMANID] = @id)",
                currentPage, maxResultCount, sort, filters, "VCHRNO", new { SalesPrefix, id = customerOrSalesmanID });
        }

        /// <summary>
        /// How many live delivery chalans carry the reference bill number.
        /// </summary>
        public Task<FunctionResponse> getRefBillNoCount(ConnectingUser conUser, string REFBILL)
        {
            // Counts chalans, not voucher rows: a chalan of three vouchers with that REFBILL
            // counts once.
            return _dbConnectionInfo.Run(conUser, async con =>
                new FunctionResponse { status = "ok", result = await con.ExecuteScalarAsync<int>("SELECT COUNT(DISTINCT [CHALANNO]) FROM [dbo].[DELIVERYCHALAN] WHERE [REFBILL] = @REFBILL AND [CANCELLED] = 0", new { REFBILL }) });
        }

        /// <summary>
        /// Saves the vehicle and driver, or updates the driver's name and transporter where the
        /// vehicle and licence are saved already.
        /// </summary>
        public Task<FunctionResponse> saveLoadSheetVehicleInfo(ConnectingUser conUser, VehicleInfo vehicleInfo)
        {
            if (string.IsNullOrEmpty(vehicleInfo?.VehicleNumber))
                return Task.FromResult(new FunctionResponse { status = "error", result = "No vehicle to save" });
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // ISNULL on both sides lets a null licence match a stored empty one and the
                // reverse. A vehicle with another licence is a different row, so a new driver is
                // inserted rather than overwriting one.
                int rows = await con.ExecuteAsync("UPDATE [dbo].[VEHICLEINFO] SET [DriverName] = @DriverName, [Transporter] = @Transporter WHERE [VehicleNumber] = @VehicleNumber AND ISNULL([DriverLicenseNumber], '') = ISNULL(@DriverLicenseNumber, '')", vehicleInfo);
                if (rows == 0)
                    await con.ExecuteAsync(_dbConnectionInfo.getInsertStringsTyped(vehicleInfo, "[dbo].[VEHICLEINFO]"), vehicleInfo);
                return new FunctionResponse { status = "ok", result = "Vehicle info saved" };
            });
        }

        public Task<FunctionResponse> getVehicleDriverInfo(ConnectingUser conUser, int currentPage, int maxResultCount, string filter, string sort)
        {
            return _dbConnectionInfo.getPagedList(conUser, VehicleInfoQuery, currentPage, maxResultCount, sort, filter, "VehicleNumber");
        }

        /// <summary>
        /// The vehicle's saved drivers, or the one of driverLicenseNumber where it is given.
        /// </summary>
        public Task<FunctionResponse> getVehicleInfoByNumber(ConnectingUser conUser, string vehicleNumber, string driverLicenseNumber)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                var vehicles = (await con.QueryAsync<VehicleInfo>(VehicleInfoQuery + " WHERE [VehicleNumber] = @vehicleNumber"
                    + (string.IsNullOrEmpty(driverLicenseNumber) ? "" : " AND [DriverLicenseNumber] = @driverLicenseNumber") + " ORDER BY [DriverName]", new { vehicleNumber, driverLicenseNumber })).ToList();
                // No row for the vehicle, or for that licence, is reported as an error rather than
                // as an empty list.
                if (vehicles.Count == 0)
                    return new FunctionResponse { status = "error", result = "Vehicle not found" };
                return new FunctionResponse { status = "ok", result = vehicles };
            });
        }
    }
}
