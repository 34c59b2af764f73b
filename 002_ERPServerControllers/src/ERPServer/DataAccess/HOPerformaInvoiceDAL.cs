/*
 * Moves documents between head office and branches. It gives lists, pages and single reads of
 * proforma invoices, tax invoices and orders, changes the status of proformas and invoices, and
 * reads the SAP_SYNC_ProductMaster rows in the master database. The SQL lives in the constants. A
 * single voucher is read by handing a header query and a line query, both bound to @voucherNo, to
 * VoucherStore.Read inside DbConnectionInfo.Run. Master swaps the user's connection for the master
 * database, and Get makes plain GET calls through one shared HttpClient.
 */
using Dapper;
using ERPServer.Models.Dto;
using ImsPosLibraryCore.Models;
using System;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Documents between the head office and its branches: the branches' proforma invoices
    /// (INVMAIN/INVPROD, numbers "PP...", their approval state in APPROVALSTATUS), the HO's tax
    /// invoices (INVMAIN/INVPROD, "TI..."), orders from branches and the mobile app
    /// (RMD_ORDERMAIN/RMD_ORDERPROD), the SAP invoices of the master database
    /// (SAP_SYNC_ProductMaster), and the calls to the order and offline-sync services.
    /// </summary>
    public class HOPerformaInvoiceDAL
    {
        /// <summary>
        /// Already ends in a WHERE on the 'PP' prefix, so callers go on with AND, as the approved
        /// list does. The branch name comes from BRANCH by COMPANYID, and a proforma whose branch
        /// row is missing still appears with a null BRANCHNAME.
        /// </summary>
        private const string PerformaQuery = "SELECT I.[VCHRNO], I.[TRNDATE], I.[COMPANYID], B.[NAME] AS [BRANCHNAME], I.[BILLTO], I.[NETAMNT], I.[APPROVALSTATUS] AS [STATUS], I.[REMARKS] FROM [dbo].[INVMAIN] I LEFT JOIN [dbo].[BRANCH] B ON B.[BRANCHID] = I.[COMPANYID] WHERE I.[VCHRNO] LIKE 'PP%'";
        /// <summary>
        /// Has no WHERE, so every caller adds one. APPROVALSTATUS is returned as STATUS, the same
        /// column name that OrderQuery gives.
        /// </summary>
        private const string InvoiceQuery = "SELECT [VCHRNO], [DIVISION], [PhiscalID], [TRNDATE], [COMPANYID], [BILLTO], [NETAMNT], [APPROVALSTATUS] AS [STATUS], [REMARKS] FROM [dbo].[INVMAIN]";
        private const string InvoiceProdQuery = "SELECT P.[VCHRNO], P.[MCODE], M.[DESCA], P.[WAREHOUSE], P.[QUANTITY], P.[RATE], P.[AMOUNT] FROM [dbo].[INVPROD] P LEFT JOIN [dbo].[MENUITEM] M ON M.[MCODE] = P.[MCODE] WHERE P.[VCHRNO] = @voucherNo";
        private const string OrderQuery = "SELECT [VCHRNO], [TRNDATE], [FROMCOMPANYID], [ORDERFROM], [BILLTO], [NETAMNT], [STATUS] FROM [dbo].[RMD_ORDERMAIN]";
        private const string OrderProdQuery = "SELECT P.[VCHRNO], P.[MCODE], M.[DESCA], P.[QUANTITY], P.[RATE], P.[AMOUNT] FROM [dbo].[RMD_ORDERPROD] P LEFT JOIN [dbo].[MENUITEM] M ON M.[MCODE] = P.[MCODE] WHERE P.[VCHRNO] = @voucherNo";
        private const string SapInvoiceQuery = "SELECT [InvoiceNo], [InvoiceDate], [Customer], [Plant], COUNT(*) AS [Lines], SUM([NetAmountItemWiseInclusiveTax]) AS [NetAmount] FROM [dbo].[SAP_SYNC_ProductMaster] WHERE ISNULL([ISDOWNLOADED], 0) = 0 GROUP BY [InvoiceNo], [InvoiceDate], [Customer], [Plant]";
        /// <summary>
        /// One static HttpClient serves every Get call of every instance; it is not created per
        /// request.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient();
        private readonly DbConnectionInfo _dbConnectionInfo;

        public HOPerformaInvoiceDAL(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        public Task<FunctionResponse> getPerformaList(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList(conUser, PerformaQuery + " ORDER BY I.[TRNDATE] DESC, I.[VCHRNO]");
        }

        public Task<FunctionResponse> getPerformaPagedList(ConnectingUser conUser, int currentPage, int maxResultCount, string sort, string filters)
        {
            return _dbConnectionInfo.getPagedList(conUser, PerformaQuery, currentPage, maxResultCount, sort, filters, "-TRNDATE");
        }

        public Task<FunctionResponse> getApprovedPerformaPagedList(ConnectingUser conUser, int currentPage, int maxResultCount, string sort, string filters)
        {
            return _dbConnectionInfo.getPagedList(conUser, PerformaQuery + " AND I.[APPROVALSTATUS] = 'APPROVED'", currentPage, maxResultCount, sort, filters, "-TRNDATE");
        }

        public Task<FunctionResponse> getPerformaInvoice(ConnectingUser conUser, string voucherNo)
        {
            // The 'PP%' condition keeps this read from returning a tax invoice or any other
            // INVMAIN row looked up by number.
            return _dbConnectionInfo.Run(conUser, con => VoucherStore.Read(con, InvoiceQuery + " WHERE [VCHRNO] = @voucherNo AND [VCHRNO] LIKE 'PP%'", InvoiceProdQuery, new { voucherNo }, "Performa invoice not found"));
        }

        public Task<FunctionResponse> ApprovePerformaInvoice(ConnectingUser conUser, string voucherNo, string remarks)
        {
            // Approval matches on the number alone, while rejection also requires COMPANYID to
            // match.
            return SetPerformaStatus(conUser, "APPROVED", " WHERE [VCHRNO] = @voucherNo AND [VCHRNO] LIKE 'PP%'", new { voucherNo, remarks });
        }

        public Task<FunctionResponse> RejectPerformaInvoice(ConnectingUser conUser, string voucherNo, string remarks, string companyid)
        {
            // companyid narrows the update to that branch's proforma, so a number from another
            // branch changes nothing and gives the not-found answer.
            return SetPerformaStatus(conUser, "REJECTED", " WHERE [VCHRNO] = @voucherNo AND [VCHRNO] LIKE 'PP%' AND [COMPANYID] = @companyid", new { voucherNo, remarks, companyid });
        }

        private Task<FunctionResponse> SetPerformaStatus(ConnectingUser conUser, string status, string where, object param)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // status is joined into the SQL text, not bound, and only the two callers supply
                // it, as 'APPROVED' or 'REJECTED'. where is appended to the UPDATE, so it must
                // start with " WHERE". The affected row count shows whether any proforma matched.
                int rows = await con.ExecuteAsync("UPDATE [dbo].[INVMAIN] SET [APPROVALSTATUS] = '" + status + "', [REMARKS] = @remarks" + where, param);
                if (rows == 0)
                    return new FunctionResponse { status = "error", result = "Performa invoice not found" };
                // The message is built from the status, for example "Performa invoice approved".
                return new FunctionResponse { status = "ok", result = "Performa invoice " + status.ToLowerInvariant() };
            });
        }

        /// <summary>
        /// Cancels the invoice that the body names (VCHRNO, REMARKS) where its type keeps it: a
        /// proforma ("PP") in INVMAIN, any other voucher in TRNMAIN.
        /// </summary>
        public Task<FunctionResponse> CanInvoiceTypeWise(ConnectingUser conUser, object data)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                var body = VoucherStore.Data(data);
                // A missing VCHRNO becomes an empty string. It has no 'PP' prefix, so it goes to
                // TRNMAIN and updates only a row whose VCHRNO is empty.
                string vchrno = (string)body["VCHRNO"] ?? "";
                // The prefix test ignores case, so "pp12" is treated as a proforma. Proformas are
                // cancelled through APPROVALSTATUS in INVMAIN, and every other voucher through
                // STATUS in TRNMAIN.
                string target = vchrno.StartsWith("PP", StringComparison.OrdinalIgnoreCase) ? "[dbo].[INVMAIN] SET [APPROVALSTATUS]" : "[dbo].[TRNMAIN] SET [STATUS]";
                int rows = await con.ExecuteAsync("UPDATE " + target + " = 'CANCELLED', [REMARKS] = @REMARKS WHERE [VCHRNO] = @VCHRNO", new { VCHRNO = vchrno, REMARKS = (string)body["REMARKS"] });
                if (rows == 0)
                    return new FunctionResponse { status = "error", result = "Invoice not found" };
                // result2 returns the number of the voucher that was cancelled.
                return new FunctionResponse { status = "ok", result = "Invoice cancelled", result2 = vchrno };
            });
        }

        public Task<FunctionResponse> getSalesOrderPagedList(ConnectingUser conUser, int currentPage, int maxResultCount, string sort, string filters)
        {
            return _dbConnectionInfo.getPagedList(conUser, OrderQuery, currentPage, maxResultCount, sort, filters, "-TRNDATE");
        }

        public Task<FunctionResponse> getHOPurchaseOrder(ConnectingUser conUser, string voucherNo, string fromcompanyid)
        {
            return _dbConnectionInfo.Run(conUser, con => VoucherStore.Read(con, OrderQuery + " WHERE [VCHRNO] = @voucherNo AND [FROMCOMPANYID] = @fromcompanyid", OrderProdQuery, new { voucherNo, fromcompanyid }, "Purchase order not found"));
        }

        public Task<FunctionResponse> getHOTaxInvoicesFromSupplierPagedList(ConnectingUser conUser, int currentPage, int maxResultCount, string sort, string filters)
        {
            return _dbConnectionInfo.getPagedList(conUser, InvoiceQuery + " WHERE [VCHRNO] LIKE 'TI%'", currentPage, maxResultCount, sort, filters, "-TRNDATE");
        }

        public Task<FunctionResponse> getHOSalesTaxInvoiceDetail(ConnectingUser conUser, string voucherNo, string fromcompanyid)
        {
            return _dbConnectionInfo.Run(conUser, con => VoucherStore.Read(con, InvoiceQuery + " WHERE [VCHRNO] = @voucherNo AND [VCHRNO] LIKE 'TI%' AND [COMPANYID] = @fromcompanyid", InvoiceProdQuery, new { voucherNo, fromcompanyid }, "Tax invoice not found"));
        }

        /// <summary>
        /// The SAP invoices not yet taken into a purchase, one row an invoice, from the master database.
        /// </summary>
        public Task<FunctionResponse> loadSAPPurhcaseInvoices(ConnectingUser conUser, int currentPage, int maxResultCount, string sort, string filters)
        {
            // Master(conUser) makes the paged query run on the master database instead of the
            // user's, with InvoiceNo as the default sort.
            return _dbConnectionInfo.getPagedList(Master(conUser), SapInvoiceQuery, currentPage, maxResultCount, sort, filters, "InvoiceNo");
        }

        public Task<FunctionResponse> getSAPProductMasterDetail(ConnectingUser conUser, string voucherNo)
        {
            return _dbConnectionInfo.Run(Master(conUser), async con =>
            {
                // An unknown InvoiceNo gives no rows and therefore the error answer; otherwise the
                // lines come back in Id order.
                var lines = (await con.QueryAsync<SAPSyncProductMasterDto>("SELECT * FROM [dbo].[SAP_SYNC_ProductMaster] WHERE [InvoiceNo] = @voucherNo ORDER BY [Id]", new { voucherNo })).ToList();
                if (lines.Count == 0)
                    return new FunctionResponse { status = "error", result = "SAP invoice not found" };
                return new FunctionResponse { status = "ok", result = lines };
            });
        }

        public Task<FunctionResponse> getPurchaseOrderFromMobilePagedList(ConnectingUser conUser, int currentPage, int maxResultCount, string sort, string filters)
        {
            // A mobile order is one with ORDERFROM 'MOBILE'.
            return _dbConnectionInfo.getPagedList(conUser, OrderQuery + " WHERE [ORDERFROM] = 'MOBILE'", currentPage, maxResultCount, sort, filters, "-TRNDATE");
        }

        /// <summary>
        /// The orders from the mobile app dated from "from" to "to", both days included.
        /// </summary>
        public Task<FunctionResponse> getMobileOrderFilteredDateWise(ConnectingUser conUser, string from, string to)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // Both ends are parsed with the invariant culture and cut to the date. TRNDATE is
                // cast to DATE as well, so an order at any time on the "to" day still matches.
                // DateTime.Parse throws a FormatException on text it cannot read.
                var param = new { from = DateTime.Parse(from, CultureInfo.InvariantCulture).Date, to = DateTime.Parse(to, CultureInfo.InvariantCulture).Date };
                var orders = await con.QueryAsync(OrderQuery + " WHERE [ORDERFROM] = 'MOBILE' AND CAST([TRNDATE] AS DATE) >= @from AND CAST([TRNDATE] AS DATE) <= @to ORDER BY [TRNDATE], [VCHRNO]", param);
                return new FunctionResponse { status = "ok", result = orders };
            });
        }

        public Task<FunctionResponse> getPurchaseOrderFromMobileApi(ConnectingUser conUser, string orderid, string orderfrom)
        {
            // orderid is bound as voucherNo because both the added header filter and
            // OrderProdQuery read @voucherNo. orderfrom must also match ORDERFROM.
            return _dbConnectionInfo.Run(conUser, con => VoucherStore.Read(con, OrderQuery + " WHERE [VCHRNO] = @voucherNo AND [ORDERFROM] = @orderfrom", OrderProdQuery, new { voucherNo = orderid, orderfrom }, "Order not found"));
        }

        public Task<FunctionResponse> getRetailerDetailsFromMobileApi(string url)
        {
            // The url is passed straight to Get, and the user's database is not used.
            return Get(url);
        }

        public Task<FunctionResponse> syncOfflineDownload(string url)
        {
            // Like the retailer call, this passes the url straight to Get, and the answer's text
            // is the result.
            return Get(url);
        }

        /// <summary>
        /// GET url: the answer's text, else "error" with the failure's message.
        /// </summary>
        private static async Task<FunctionResponse> Get(string url)
        {
            // Any failure is caught and turned into an "error" answer carrying the exception's
            // message, so callers get a response instead of an exception. This covers a network
            // error, a non-success status raised by EnsureSuccessStatusCode, and a read error.
            try
            {
                // The using disposes the response once its body has been read into a string.
                using (var response = await Client.GetAsync(url))
                {
                    response.EnsureSuccessStatusCode();
                    return new FunctionResponse { status = "ok", result = await response.Content.ReadAsStringAsync() };
                }
            }
            catch (Exception ex)
            {
                return new FunctionResponse { status = "error", result = ex.Message };
            }
        }

        private static ConnectingUser Master(ConnectingUser conUser)
        {
            // Only user is copied over. The connection string is set to the user's
            // MasterDBConnectionString, and no other member is set.
            return new ConnectingUser { user = conUser.user, userConnectionString = conUser.MasterDBConnectionString };
        }
    }
}
