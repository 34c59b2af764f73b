/*
 * Lists the workshop's tables, staff, customers, job descriptions and job cards, saves a job card
 * with its job lines, and sums the cards for a dashboard, all through DbConnectionInfo. Plain
 * lists go through getList, and reads or writes that need several statements or a transaction go
 * through Run. saveJobCard and getJobCardFromID take untyped bodies and read them as JSON through
 * JObject, expecting the record under "data". A card's TOTAL is computed on save from its lines
 * rather than taken from the body.
 */
using Dapper;
using ImsPosLibraryCore.Models;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Job cards of the workshop (JOBCARD_MAIN, key JOBCARDID, and their jobs JOBCARD_DETAIL), with
    /// the staff (STAFF by ROLE: Supervisor, Mechanic), tables (JOB_TABLE), job descriptions
    /// (JOB_DESCRIPTION) and customers (RMD_ACLIST, PTYPE C) they name.
    /// </summary>
    public class JobCardDAL
    {
        /// <summary>
        /// Shared SELECT for the card header, extended with WHERE and ORDER BY by the list,
        /// open-card and single-card reads.
        /// </summary>
        private const string MainQuery = "SELECT [JOBCARDID], [JOBDATE], [CUSTOMER], [CUSTOMERNAME], [TABLENO], [SUPERVISOR], [MECHANIC], [VEHICLENO], [STATUS], [REMARKS], [TOTAL] FROM [dbo].[JOBCARD_MAIN]";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public JobCardDAL(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        public Task<FunctionResponse> getTableList(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList(conUser, "SELECT [TABLENO], [NAME] FROM [dbo].[JOB_TABLE] ORDER BY [TABLENO]");
        }

        public Task<FunctionResponse> getJobCardList(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList(conUser, MainQuery + " ORDER BY [JOBCARDID] DESC");
        }

        public Task<FunctionResponse> getAllSuperVisorName(ConnectingUser conUser)
        {
            // Supervisors and mechanics share STAFF and differ only in the ROLE value passed.
            return _dbConnectionInfo.getList(conUser, "SELECT [NAME] FROM [dbo].[STAFF] WHERE [ROLE] = @role ORDER BY [NAME]", new { role = "Supervisor" });
        }

        public Task<FunctionResponse> getAllMACHANIC(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList(conUser, "SELECT [NAME] FROM [dbo].[STAFF] WHERE [ROLE] = @role ORDER BY [NAME]", new { role = "Mechanic" });
        }

        /// <summary>
        /// The job cards still open (STATUS not Closed).
        /// </summary>
        public Task<FunctionResponse> getJobCardMain(ConnectingUser conUser)
        {
            // ISNULL makes a card with no STATUS count as open.
            return _dbConnectionInfo.getList(conUser, MainQuery + " WHERE ISNULL([STATUS], '') <> 'Closed' ORDER BY [JOBCARDID] DESC");
        }

        /// <summary>
        /// Saves { mode, data: { JOBCARDID, ..., details: [{ DESCRIPTION, AMOUNT }] } }: mode "add"
        /// makes a job card, any other mode replaces the one of data.JOBCARDID; TOTAL is the
        /// details' sum.
        /// </summary>
        public Task<FunctionResponse> saveJobCard(ConnectingUser conUser, object param)
        {
            // A null body becomes an empty object, which fails the data check below and answers
            // error without touching the database.
            var body = param == null ? new JObject() : JObject.FromObject(param);
            if (!(body["data"] is JObject data))
                return Task.FromResult(new FunctionResponse { status = "error", result = "No data to save in Job card" });
            var details = data["details"] as JArray ?? new JArray();
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                decimal total = 0;
                // Lines without AMOUNT add 0, so amounts of 500, 250.5 and one missing give a
                // TOTAL of 750.5.
                foreach (var d in details)
                    total += (decimal?)d["AMOUNT"] ?? 0;
                // A missing JOBCARDID reads as 0 and a missing JOBDATE as the server's current
                // time.
                var main = new
                {
                    JOBCARDID = (int?)data["JOBCARDID"] ?? 0,
                    JOBDATE = (DateTime?)data["JOBDATE"] ?? DateTime.Now,
                    CUSTOMER = (string)data["CUSTOMER"],
                    CUSTOMERNAME = (string)data["CUSTOMERNAME"],
                    TABLENO = (string)data["TABLENO"],
                    SUPERVISOR = (string)data["SUPERVISOR"],
                    MECHANIC = (string)data["MECHANIC"],
                    VEHICLENO = (string)data["VEHICLENO"],
                    STATUS = (string)data["STATUS"],
                    REMARKS = (string)data["REMARKS"],
                    TOTAL = total
                };
                con.Open();
                using (var tran = con.BeginTransaction())
                {
                    int id = main.JOBCARDID;
                    // Mode "add" inserts a card and takes the new identity as id, ignoring
                    // data.JOBCARDID. Any other mode updates the card of JOBCARDID. If that update
                    // touches no row, the method returns before Commit and the transaction rolls
                    // back. Otherwise the old lines are deleted, so the new list replaces them
                    // rather than adding to them.
                    if (string.Equals((string)body["mode"], "add", StringComparison.OrdinalIgnoreCase))
                        id = await con.ExecuteScalarAsync<int>("INSERT INTO [dbo].[JOBCARD_MAIN] ([JOBDATE], [CUSTOMER], [CUSTOMERNAME], [TABLENO], [SUPERVISOR], [MECHANIC], [VEHICLENO], [STATUS], [REMARKS], [TOTAL]) VALUES (@JOBDATE, @CUSTOMER, @CUSTOMERNAME, @TABLENO, @SUPERVISOR, @MECHANIC, @VEHICLENO, @STATUS, @REMARKS, @TOTAL); SELECT SCOPE_IDENTITY()", main, tran);
                    else if (await con.ExecuteAsync("UPDATE [dbo].[JOBCARD_MAIN] SET [JOBDATE] = @JOBDATE, [CUSTOMER] = @CUSTOMER, [CUSTOMERNAME] = @CUSTOMERNAME, [TABLENO] = @TABLENO, [SUPERVISOR] = @SUPERVISOR, [MECHANIC] = @MECHANIC, [VEHICLENO] = @VEHICLENO, [STATUS] = @STATUS, [REMARKS] = @REMARKS, [TOTAL] = @TOTAL WHERE [JOBCARDID] = @JOBCARDID", main, tran) == 0)
                        return new FunctionResponse { status = "error", result = "Job card not found" };
                    else
                        await con.ExecuteAsync("DELETE FROM [dbo].[JOBCARD_DETAIL] WHERE [JOBCARDID] = @id", new { id }, tran);
                    // Each line carries its own MECHANIC, separate from the card's, and lines are
                    // inserted under the card's id in both modes.
                    foreach (var d in details)
                        await con.ExecuteAsync("INSERT INTO [dbo].[JOBCARD_DETAIL] ([JOBCARDID], [DESCRIPTION], [MECHANIC], [AMOUNT]) VALUES (@id, @DESCRIPTION, @MECHANIC, @AMOUNT)",
                            new { id, DESCRIPTION = (string)d["DESCRIPTION"], MECHANIC = (string)d["MECHANIC"], AMOUNT = (decimal?)d["AMOUNT"] }, tran);
                    tran.Commit();
                    // result2 carries the card id, whether new or existing.
                    return new FunctionResponse { status = "ok", result = "Job card saved", result2 = id };
                }
            });
        }

        public Task<FunctionResponse> getCustomerList(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList(conUser, "SELECT [ACID], [ACNAME], [ADDRESS], [MOBILE] FROM [dbo].[RMD_ACLIST] WHERE [PTYPE] = 'C' ORDER BY [ACNAME]");
        }

        public Task<FunctionResponse> getJobDesciption(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList(conUser, "SELECT [ID], [DESCRIPTION], [RATE] FROM [dbo].[JOB_DESCRIPTION] ORDER BY [DESCRIPTION]");
        }

        /// <summary>
        /// The job card of data.JOBCARDID (result) with its jobs (result2).
        /// </summary>
        public Task<FunctionResponse> getJobCardFromID(ConnectingUser conUser, object queryObj)
        {
            // The id is read before Run is called, so a body without data.JOBCARDID throws from
            // this call itself.
            int id = (int)JObject.FromObject(queryObj)["data"]["JOBCARDID"];
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                var main = await con.QueryFirstOrDefaultAsync(MainQuery + " WHERE [JOBCARDID] = @id", new { id });
                if (main == null)
                    return new FunctionResponse { status = "error", result = "Job card not found" };
                // Lines are read only after the header is found. A missing card answers error and
                // leaves result2 unset.
                var details = await con.QueryAsync("SELECT [DESCRIPTION], [MECHANIC], [AMOUNT] FROM [dbo].[JOBCARD_DETAIL] WHERE [JOBCARDID] = @id", new { id });
                return new FunctionResponse { status = "ok", result = main, result2 = details };
            });
        }

        /// <summary>
        /// The workshop at a glance: job cards in all, open, closed, and the closed ones' total.
        /// </summary>
        public Task<FunctionResponse> getdashboardBusiness(ConnectingUser conUser)
        {
            // One aggregate row: 5 cards, 2 of them Closed with totals 100 and 50, give TOTALJOBS
            // 5, OPENJOBS 3, CLOSEDJOBS 2 and CLOSEDAMOUNT 150. A null STATUS counts as open. On
            // an empty table only CLOSEDAMOUNT is wrapped to 0, and the two count sums come back
            // NULL.
            return _dbConnectionInfo.Run(conUser, async con => new FunctionResponse
            {
                status = "ok",
                result = await con.QueryFirstAsync("SELECT COUNT(*) AS [TOTALJOBS], SUM(CASE WHEN ISNULL([STATUS], '') <> 'Closed' THEN 1 ELSE 0 END) AS [OPENJOBS], SUM(CASE WHEN [STATUS] = 'Closed' THEN 1 ELSE 0 END) AS [CLOSEDJOBS], ISNULL(SUM(CASE WHEN [STATUS] = 'Closed' THEN [TOTAL] ELSE 0 END), 0) AS [CLOSEDAMOUNT] FROM [dbo].[JOBCARD_MAIN]")
            });
        }
    }
}
