/*
 * Works out dashboard figures by running aggregate SQL over voucher, ledger and stock tables
 * through _dbConnectionInfo.Run. Most public methods pass SQL and a parameter factory to Query or
 * to Ranked. Filter, Before and End turn a text date and a reportmode into the bounds that the
 * Period fragment uses. The top-five lists and the report tiles go through Cached, which keeps
 * their rows in DASHBOARD_OPTIMIZATION under a key and reads them back from there.
 */
using Dapper;
using ERPServer.Models;
using ImsPosLibraryCore.Models;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Dashboard figures from the vouchers (TRNMAIN, TRNPROD: sales VCHRNO 'TI%', returns 'CN%',
    /// purchases 'PI%'), the ledger rows (TRNTRAN) of the parties (RMD_ACLIST, ACID 'PA%', PTYPE
    /// 'C' for customers), salesmen's targets (AchievementMaster), the report tiles
    /// (REPORT_DASHBOARD) and the saved top-five rows (DASHBOARD_OPTIMIZATION).
    /// Dates arrive as text and go to the database as DateTime parameters; reportmode picks the
    /// period up to the end of the date: 1 its month, 2 the day itself, else the whole year.
    /// A day runs from after the last tick (3 ms) of the one before to its own last tick, so a
    /// date stored without its time falls in its own day.
    /// </summary>
    public class DashBoardDAL
    {
        private const string Period = " m.DIVISION = @div AND m.PhiscalID = @fyid AND m.TRNDATE > @after AND m.TRNDATE <= @until";
        /// <summary>
        /// Joins voucher lines to their headers by VCHRNO. The LEFT JOIN keeps lines whose MCODE
        /// has no MENUITEM and leaves their DESCA null.
        /// </summary>
        private const string Lines = " FROM TRNPROD p JOIN TRNMAIN m ON m.VCHRNO = p.VCHRNO LEFT JOIN MENUITEM i ON i.MCODE = p.MCODE";
        /// <summary>
        /// Matches saved rows on all six key columns, which Dapper binds from the key object's
        /// properties of the same names. Dates must match exactly, time included.
        /// </summary>
        private const string Saved = " WHERE EndPoint = @EndPoint AND Date1 = @Date1 AND Date2 = @Date2 AND Type = @Type AND ReportMode = @ReportMode AND Category = @Category";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public DashBoardDAL(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        private static DateTime Day(string date) => DateTime.Parse(date, CultureInfo.InvariantCulture).Date;

        private static DateTime Before(DateTime day) => day.AddMilliseconds(-3);

        /// <summary>
        /// For day D, End gives 23:59:59.997 on D, the last value a SQL Server datetime holds
        /// before D+1, so a row at midnight of D+1 falls outside.
        /// </summary>
        private static DateTime End(DateTime day) => day.AddDays(1).AddMilliseconds(-3);

        private static object Filter(string date, string div, string fyid, int reportmode = 0)
        {
            var day = Day(date);
            // With reportmode 1 and a date on the 15th, the period starts on the 1st: after is 3
            // ms before the 1st and until is the end of the 15th. Any mode other than 1 or 2
            // starts at 1900-01-01, which leaves fyid as the only lower limit.
            var from = reportmode == 1 ? new DateTime(day.Year, day.Month, 1) : reportmode == 2 ? day : new DateTime(1900, 1, 1);
            return new { div, fyid, after = Before(from), until = End(day) };
        }

        private Task<FunctionResponse> Query(ConnectingUser user, string sql, Func<object> param, bool single = false)
        {
            return _dbConnectionInfo.Run(user, async con =>
            {
                // param is called here, inside the lambda, so a bad date that Filter fails to
                // parse throws within Run rather than before it.
                var rows = await con.QueryAsync(sql, param());
                // Only the SUM queries without GROUP BY pass single. Such a query returns exactly
                // one row even when nothing matches, so First never meets an empty set.
                return new FunctionResponse { status = "ok", result = single ? rows.First() : rows };
            });
        }

        public Task<FunctionResponse> getDashBoardMainData(ConnectingUser user, string date, string div, string fyid)
        {
            // One scan sorts each voucher by its number prefix; ISNULL turns the NULL that SUM
            // gives over no rows into 0.
            return Query(user, "SELECT ISNULL(SUM(CASE WHEN m.VCHRNO LIKE 'TI%' THEN m.NETAMNT ELSE 0 END), 0) AS SALES," +
                " ISNULL(SUM(CASE WHEN m.VCHRNO LIKE 'CN%' THEN m.NETAMNT ELSE 0 END), 0) AS SALESRETURN," +
                " ISNULL(SUM(CASE WHEN m.VCHRNO LIKE 'PI%' THEN m.NETAMNT ELSE 0 END), 0) AS PURCHASE FROM TRNMAIN m WHERE" + Period,
                () => Filter(date, div, fyid), true);
        }

        public Task<FunctionResponse> getDashBoardDebtorsCreditorsValue(ConnectingUser user, string date, string div, string fyid)
        {
            // ISNULL(a.PTYPE, '') counts parties with no PTYPE as creditors, because NULL <> 'C'
            // alone is unknown and would drop them. TRNMAIN is joined only so that Period has its
            // m columns.
            return Query(user, "SELECT ISNULL(SUM(CASE WHEN a.PTYPE = 'C' THEN t.DRAMNT - t.CRAMNT ELSE 0 END), 0) AS DEBTORS," +
                " ISNULL(SUM(CASE WHEN ISNULL(a.PTYPE, '') <> 'C' THEN t.CRAMNT - t.DRAMNT ELSE 0 END), 0) AS CREDITORS" +
                " FROM TRNTRAN t JOIN RMD_ACLIST a ON a.ACID = t.A_ACID JOIN TRNMAIN m ON m.VCHRNO = t.VCHRNO WHERE a.ACID LIKE 'PA%' AND" + Period,
                () => Filter(date, div, fyid), true);
        }

        /// <summary>Money received into and paid out of the cash account (SETTING.CashAc).</summary>
        public Task<FunctionResponse> getDasyboardReceivePayment(ConnectingUser user, string date, string div, string fyid)
        {
            // Debits to the cash account count as received and credits as paid. If SETTING has no
            // row, the subquery is NULL, nothing matches, and both sums are 0.
            return Query(user, "SELECT ISNULL(SUM(t.DRAMNT), 0) AS RECEIVED, ISNULL(SUM(t.CRAMNT), 0) AS PAID" +
                " FROM TRNTRAN t JOIN TRNMAIN m ON m.VCHRNO = t.VCHRNO WHERE t.A_ACID = (SELECT TOP 1 CashAc FROM SETTING) AND" + Period,
                () => Filter(date, div, fyid), true);
        }

        public Task<FunctionResponse> getPurchaseSalesReport(ConnectingUser user, string date, string div, string fyid, int reportmode)
        {
            // Style 23 formats the date as yyyy-mm-dd, which groups rows by calendar day and sorts
            // them as text in date order. Days without vouchers are absent rather than shown as
            // zero.
            return Query(user, "SELECT CONVERT(VARCHAR(10), m.TRNDATE, 23) AS TRNDATE," +
                " ISNULL(SUM(CASE WHEN m.VCHRNO LIKE 'PI%' THEN m.NETAMNT ELSE 0 END), 0) AS PURCHASE," +
                " ISNULL(SUM(CASE WHEN m.VCHRNO LIKE 'TI%' THEN m.NETAMNT ELSE 0 END), 0) AS SALES" +
                " FROM TRNMAIN m WHERE" + Period + " GROUP BY CONVERT(VARCHAR(10), m.TRNDATE, 23) ORDER BY CONVERT(VARCHAR(10), m.TRNDATE, 23)",
                () => Filter(date, div, fyid, reportmode));
        }

        public Task<FunctionResponse> getDashBoardStockPosition(ConnectingUser user, string date, string div, string fyid, int reportmode)
        {
            // REALQTY_IN counts as stock in and RealQty as stock out for every voucher type in the
            // period, with nulls taken as 0.
            return Query(user, "SELECT p.MCODE, i.DESCA, SUM(ISNULL(p.REALQTY_IN, 0)) AS STOCKIN, SUM(ISNULL(p.RealQty, 0)) AS STOCKOUT," +
                " SUM(ISNULL(p.REALQTY_IN, 0) - ISNULL(p.RealQty, 0)) AS BALANCE" + Lines + " WHERE" + Period + " GROUP BY p.MCODE, i.DESCA ORDER BY p.MCODE",
                () => Filter(date, div, fyid, reportmode));
        }

        public Task<FunctionResponse> getDashboardTopSalesByQty(ConnectingUser user, string date, string div, string fyid, int reportmode)
        {
            // Shares are worked out over all items before the top 10 are taken, so the ten shares
            // can add up to less than 100.
            return Ranked(user, date, div, fyid, reportmode, r => r.QUANTITY, 10);
        }

        public Task<FunctionResponse> getDashboardTopSalesByValue(ConnectingUser user, string date, string div, string fyid, int reportmode)
        {
            return Ranked(user, date, div, fyid, reportmode, r => r.VALUE, 10);
        }

        public Task<FunctionResponse> getDashboardSalesContribution(ConnectingUser user, string date, string div, string fyid, int reportmode)
        {
            // int.MaxValue makes Take keep every item, so the shares cover all sales and add up to
            // about 100, allowing for rounding.
            return Ranked(user, date, div, fyid, reportmode, r => r.VALUE, int.MaxValue);
        }

        /// <summary>Items sold, biggest first by the measure, each with its share of the measure's total.</summary>
        private Task<FunctionResponse> Ranked(ConnectingUser user, string date, string div, string fyid, int reportmode, Func<ItemSales, decimal> measure, int top)
        {
            return _dbConnectionInfo.Run(user, async con =>
            {
                // Only sales vouchers ('TI%') count; quantity and amount are summed per item over
                // the period that Filter gives.
                var items = (await con.QueryAsync<ItemSales>("SELECT p.MCODE, i.DESCA, SUM(p.QUANTITY) AS QUANTITY, SUM(p.AMOUNT) AS VALUE" + Lines +
                    " WHERE m.VCHRNO LIKE 'TI%' AND" + Period + " GROUP BY p.MCODE, i.DESCA", Filter(date, div, fyid, reportmode))).ToList();
                decimal total = items.Sum(measure);
                foreach (var item in items)
                    item.CONTRIBUTION = total == 0 ? 0 : Math.Round(100 * measure(item) / total, 2);
                return new FunctionResponse { status = "ok", result = items.OrderByDescending(measure).Take(top).ToList() };
            });
        }

        public Task<FunctionResponse> getDashboardSalesByValueTarget(ConnectingUser user, string date, string salesmanId, string reporttype)
        {
            // A target applies when its range overlaps the date's day. SALES sums the salesman's
            // sales vouchers from the target's FromDate through the end of the date, so a target
            // running from the 1st to the 31st, asked about the 10th, counts the 1st to the 10th.
            return Query(user, "SELECT a.SSMCODE, a.FromDate, a.ToDate, a.SalesValueTarget AS TARGET, ISNULL((SELECT SUM(m.NETAMNT) FROM TRNMAIN m" +
                " WHERE m.VCHRNO LIKE 'TI%' AND m.SALESMANID = a.SSMCODE AND m.TRNDATE >= a.FromDate AND m.TRNDATE <= @until), 0) AS SALES" +
                " FROM AchievementMaster a WHERE a.SSMCODE = @salesmanId AND a.FromDate <= @until AND a.ToDate > @after",
                () => new { salesmanId, after = Before(Day(date)), until = End(Day(date)) });
        }

        public Task<FunctionResponse> getDashboardTopThreeSales(ConnectingUser user, string date)
        {
            return TopThreeOfTheDay(user, date, "TI%");
        }

        public Task<FunctionResponse> getDashboardTopThreeSalesReturn(ConnectingUser user, string date)
        {
            return TopThreeOfTheDay(user, date, "CN%");
        }

        private Task<FunctionResponse> TopThreeOfTheDay(ConnectingUser user, string date, string kind)
        {
            // kind is a LIKE pattern sent as a parameter. Only the one day is searched, with no
            // division or year filter.
            return Query(user, "SELECT TOP 3 m.VCHRNO, m.TRNDATE, m.BILLTO, m.NETAMNT FROM TRNMAIN m" +
                " WHERE m.VCHRNO LIKE @kind AND m.TRNDATE > @after AND m.TRNDATE <= @until ORDER BY m.NETAMNT DESC",
                () => new { kind, after = Before(Day(date)), until = End(Day(date)) });
        }

        /// <summary>The items with the most stock at the end of the date (all the year without one), of one item if mcode is given.</summary>
        public Task<FunctionResponse> getDashboardTopThreeStockHolding(ConnectingUser user, string mcode, string date, string phiscalid)
        {
            // Each item's stock is the year's opening quantity plus every voucher line's inward
            // minus outward quantity up to until; UNION ALL keeps repeated rows so each one adds
            // to the sum. An empty mcode becomes null, so the @mcode IS NULL test lets every item
            // through. An empty date uses 9999-12-30 because End adds a day, and starting from
            // 9999-12-31 would overflow DateTime.
            return Query(user, "SELECT TOP 3 s.MCODE, i.DESCA, SUM(s.QUANTITY) AS STOCK FROM (" +
                "SELECT o.MCODE, o.QUANTITY FROM OPENINGSTOCK o WHERE o.PhiscalID = @phiscalid UNION ALL" +
                " SELECT p.MCODE, ISNULL(p.REALQTY_IN, 0) - ISNULL(p.RealQty, 0) FROM TRNPROD p JOIN TRNMAIN m ON m.VCHRNO = p.VCHRNO" +
                " WHERE m.PhiscalID = @phiscalid AND m.TRNDATE <= @until) s LEFT JOIN MENUITEM i ON i.MCODE = s.MCODE" +
                " WHERE (@mcode IS NULL OR s.MCODE = @mcode) GROUP BY s.MCODE, i.DESCA ORDER BY SUM(s.QUANTITY) DESC",
                () => new { phiscalid, mcode = string.IsNullOrEmpty(mcode) ? null : mcode, until = End(string.IsNullOrEmpty(date) ? new DateTime(9999, 12, 30) : Day(date)) });
        }

        public Task<FunctionResponse> getDashboardHighSales(ConnectingUser user, string phiscalid)
        {
            return HighestBills(user, phiscalid, "TI%");
        }

        public Task<FunctionResponse> getDashboardHighSalesReturn(ConnectingUser user, string phiscalid)
        {
            return HighestBills(user, phiscalid, "CN%");
        }

        private Task<FunctionResponse> HighestBills(ConnectingUser user, string phiscalid, string kind)
        {
            // Takes the five largest bills of the kind across the whole fiscal year, with no date
            // or division limit.
            return Query(user, "SELECT TOP 5 m.VCHRNO, m.TRNDATE, m.BILLTO, m.NETAMNT FROM TRNMAIN m" +
                " WHERE m.VCHRNO LIKE @kind AND m.PhiscalID = @phiscalid ORDER BY m.NETAMNT DESC", () => new { kind, phiscalid });
        }

        /// <summary>The stock received in the year that expires first.</summary>
        public Task<FunctionResponse> getDashboardHighExpiry(ConnectingUser user, string phiscalid)
        {
            // Only inward lines that have an expiry date are taken, with the soonest expiry first.
            return Query(user, "SELECT TOP 5 p.VCHRNO, p.MCODE, i.DESCA, p.EXPDATE, p.REALQTY_IN AS QUANTITY" + Lines +
                " WHERE m.PhiscalID = @phiscalid AND p.EXPDATE IS NOT NULL AND p.REALQTY_IN > 0 ORDER BY p.EXPDATE", () => new { phiscalid });
        }

        public Task<FunctionResponse> getDashboardHighScheme(ConnectingUser user, string phiscalid)
        {
            // Each sales line is ranked by its own PrimaryDiscount, so one voucher can appear more
            // than once.
            return Query(user, "SELECT TOP 5 m.VCHRNO, m.TRNDATE, p.MCODE, i.DESCA, p.PrimaryDiscount" + Lines +
                " WHERE m.VCHRNO LIKE 'TI%' AND m.PhiscalID = @phiscalid AND p.PrimaryDiscount > 0 ORDER BY p.PrimaryDiscount DESC", () => new { phiscalid });
        }

        public Task<FunctionResponse> getTopFiveStockSalesDashboard(ConnectingUser user, string date1, string date2, int Type, int Category, int cache)
        {
            // Groups sales by party (PARAC), putting the account name in Name and the ACID in
            // ITEMDESC; Type is stored as text in the key.
            return TopFive(user, "getDAB_TOP5STOCKIESTSALES", () => (Day(date1), Day(date2)), Type.ToString(), Category, cache,
                "SELECT a.ACNAME AS Name, a.ACID AS ITEMDESC, SUM(m.NETAMNT) AS Value FROM TRNMAIN m JOIN RMD_ACLIST a ON a.ACID = m.PARAC" +
                " WHERE m.VCHRNO LIKE 'TI%' AND m.TRNDATE > @after AND m.TRNDATE <= @until GROUP BY a.ACID, a.ACNAME");
        }

        public Task<FunctionResponse> getTopFiveProductSalesDashBoard(ConnectingUser user, string date1, string date2, int Type, int Category, int cache)
        {
            return TopFive(user, "getDAB_TOP5PRODUCTSALES", () => (Day(date1), Day(date2)), Type.ToString(), Category, cache,
                "SELECT p.MCODE AS Name, i.DESCA AS ITEMDESC, SUM(p.AMOUNT) AS Value" + Lines +
                " WHERE m.VCHRNO LIKE 'TI%' AND m.TRNDATE > @after AND m.TRNDATE <= @until GROUP BY p.MCODE, i.DESCA");
        }

        public Task<FunctionResponse> getTopFiveScemeutilizationDashBoard(ConnectingUser user, DateTime date1, DateTime date2, string Type, int category, int cache)
        {
            // .Date drops the times so that the key matches earlier saves for the same days. A
            // null Type becomes "" because Type = NULL in Saved would never match.
            return TopFive(user, "getDAB_TOP5SCHEMEUTILIZATION", () => (date1.Date, date2.Date), Type ?? "", category, cache,
                "SELECT p.MCODE AS Name, i.DESCA AS ITEMDESC, SUM(p.PrimaryDiscount) AS Value" + Lines +
                " WHERE m.VCHRNO LIKE 'TI%' AND p.PrimaryDiscount > 0 AND m.TRNDATE > @after AND m.TRNDATE <= @until GROUP BY p.MCODE, i.DESCA");
        }

        /// <summary>Five parties or items, biggest first, with their share of the total, saved for the endpoint and range.</summary>
        private Task<FunctionResponse> TopFive(ConnectingUser user, string endPoint, Func<(DateTime, DateTime)> dates, string type, int category, int cache, string sql)
        {
            // The key leaves ReportMode unset. The range runs from the start of Date1 through the
            // end of Date2, both inclusive.
            return Cached(user, () => new Dashboard_Optimization { EndPoint = endPoint, Date1 = dates().Item1, Date2 = dates().Item2, Type = type, Category = category }, cache, async (con, key) =>
            {
                var rows = (await con.QueryAsync<Figure>(sql, new { after = Before(key.Date1), until = End(key.Date2) })).ToList();
                decimal total = rows.Sum(r => r.Value);
                // Shares are taken of the total over all rows, before the cut to five. Value and
                // Contribution are stored as text with two decimals and a '.' separator, whatever
                // the culture.
                return rows.OrderByDescending(r => r.Value).Take(5).Select(r => new Dashboard_Optimization
                {
                    Name = r.Name,
                    ITEMDESC = r.ITEMDESC,
                    Value = r.Value.ToString("0.00", CultureInfo.InvariantCulture),
                    Contribution = (total == 0 ? 0 : 100 * r.Value / total).ToString("0.00", CultureInfo.InvariantCulture)
                });
            }, saved => saved);
        }

        /// <summary>The report tiles of a ReportMode and category, saved for the range.</summary>
        public Task<FunctionResponse> getDAB_REPORT_DASHBOARD(ConnectingUser user, DateTime date1, DateTime date2, int ReportMode, int category, int cache)
        {
            // The dates, used as given with their time, only label the saved copy; the tile query
            // reads REPORT_DASHBOARD by ReportMode and category alone. The answer maps the saved
            // rows back to REPORT_DASHBOARD, taking ReportMode and Category from the key that
            // Cached stamped on them.
            return Cached(user, () => new Dashboard_Optimization { EndPoint = "getDAB_REPORT_DASHBOARD", Date1 = date1, Date2 = date2, Type = "", ReportMode = ReportMode, Category = category }, cache, async (con, key) =>
                (await con.QueryAsync<REPORT_DASHBOARD>("SELECT EndPoint, CHART, DESCRIPTION, VALUE, ReportMode, Category FROM REPORT_DASHBOARD" +
                    " WHERE ReportMode = @ReportMode AND Category = @category", new { ReportMode, category }))
                .Select(t => new Dashboard_Optimization { Name = t.EndPoint, Chart = t.CHART, ITEMDESC = t.DESCRIPTION, Value = t.VALUE }),
                saved => saved.Select(s => new REPORT_DASHBOARD { EndPoint = s.Name, CHART = s.Chart, DESCRIPTION = s.ITEMDESC, VALUE = s.Value, ReportMode = s.ReportMode, Category = s.Category }).ToList());
        }

        /// <summary>
        /// With cache 1 the rows saved earlier for the key, if there are any; otherwise the rows
        /// worked out now, saved in place of the earlier ones.
        /// </summary>
        private Task<FunctionResponse> Cached(ConnectingUser user, Func<Dashboard_Optimization> makeKey, int cache,
            Func<SqlConnection, Dashboard_Optimization, Task<IEnumerable<Dashboard_Optimization>>> work, Func<List<Dashboard_Optimization>, object> answer)
        {
            return _dbConnectionInfo.Run(user, async con =>
            {
                var key = makeKey();
                // Any cache value other than 1 always recomputes the rows. With 1, they are
                // recomputed only when nothing is saved, so a computation that yields no rows is
                // redone on every call.
                if (cache != 1 || !(await con.QueryAsync<int>("SELECT TOP 1 Id FROM DASHBOARD_OPTIMIZATION" + Saved, key)).Any())
                {
                    // Read once so that every row of one save carries the same timestamp.
                    var now = DateTime.Now;
                    var rows = (await work(con, key)).ToList();
                    // Each row gets the key's columns so that the Saved filter finds it on the
                    // next read.
                    foreach (var row in rows)
                    {
                        (row.EndPoint, row.Date1, row.Date2, row.Type, row.ReportMode, row.Category) = (key.EndPoint, key.Date1, key.Date2, key.Type, key.ReportMode, key.Category);
                        (row.SavedDate, row.SavedTime) = (now.Date, now);
                    }
                    // Deleting first makes a recompute replace the earlier rows for the key rather
                    // than add to them. With an empty list, Dapper inserts nothing.
                    await con.ExecuteAsync("DELETE FROM DASHBOARD_OPTIMIZATION" + Saved, key);
                    await con.ExecuteAsync("INSERT INTO DASHBOARD_OPTIMIZATION (EndPoint, Date1, Date2, Type, Name, Contribution, Value, ReportMode, Category, Chart, SavedDate, SavedTime, ITEMDESC)" +
                        " VALUES (@EndPoint, @Date1, @Date2, @Type, @Name, @Contribution, @Value, @ReportMode, @Category, @Chart, @SavedDate, @SavedTime, @ITEMDESC)", rows);
                }
                // The answer is always read back from the table, even right after saving, so both
                // paths return rows in the same form, ordered by Id.
                var saved = (await con.QueryAsync<Dashboard_Optimization>("SELECT * FROM DASHBOARD_OPTIMIZATION" + Saved + " ORDER BY Id", key)).ToList();
                return new FunctionResponse { status = "ok", result = answer(saved) };
            });
        }

        /// <summary>
        /// Dapper fills the first four properties from the Ranked query's columns by name.
        /// CONTRIBUTION is not selected; Ranked sets it afterwards.
        /// </summary>
        public class ItemSales
        {
            public string MCODE { get; set; }
            public string DESCA { get; set; }
            public decimal QUANTITY { get; set; }
            public decimal VALUE { get; set; }
            public decimal CONTRIBUTION { get; set; }
        }

        /// <summary>
        /// Holds the TopFive queries' aliased columns Name, ITEMDESC and Value, each of which
        /// TopFive turns into a Dashboard_Optimization.
        /// </summary>
        private class Figure
        {
            public string Name { get; set; }
            public string ITEMDESC { get; set; }
            public decimal Value { get; set; }
        }
    }
}
