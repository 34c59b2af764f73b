/*
 * Reads and writes incentives and their monthly metrics by handing the user and SQL to the shared
 * DbConnectionInfo. The two query constants hold the bare SELECTs, which the methods extend with
 * WHERE and ORDER BY clauses. Every metric method except the Excel export passes its answer
 * through WithMessage, so a failure's text is also found in message. The incentive methods return
 * DbConnectionInfo's answers unchanged.
 */
using Dapper;
using ERPServer.Models;
using ImsPosLibraryCore.Models;
using System.Data;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Incentives (table INCENTIVE, key INCENTIVEID) and their monthly metrics (INCENTIVE_METRICS,
    /// key METRICSID, YEAR, MONTH). Metric answers carry message when they fail.
    /// </summary>
    public class IncentiveDAL
    {
        /// <summary>
        /// Kept without a WHERE clause because callers append their own filters and ordering.
        /// </summary>
        private const string IncentiveQuery = "SELECT [INCENTIVEID], [NAME], [DESCRIPTION], [AMOUNT], [STATUS] FROM [dbo].[INCENTIVE]";
        private const string MetricsQuery = "SELECT [METRICSID], [INCENTIVEID], [YEAR], [MONTH], [METRICNAME], [TARGET], [WEIGHTAGE] FROM [dbo].[INCENTIVE_METRICS]";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public IncentiveDAL(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        private static FunctionResponse WithMessage(FunctionResponse response)
        {
            // Only failures are touched: their result text is copied into message, and an ok
            // answer is returned as it came.
            if (response.status != "ok")
                response.message = (string)response.result;
            return response;
        }

        public Task<FunctionResponse> SaveIncentive(ConnectingUser conUser, object incent)
        {
            return _dbConnectionInfo.SaveInDatabase(conUser, incent, "[dbo].[INCENTIVE]", "INCENTIVEID", "Incentive");
        }

        public Task<FunctionResponse> GetIncentives(ConnectingUser conUser, PagedQueryRequestDto q)
        {
            // A null request is replaced by a default one so that its page, size, sort and filters
            // can be read.
            q = q ?? new PagedQueryRequestDto();
            return _dbConnectionInfo.getPagedList(conUser, IncentiveQuery, q.currentPage, q.maxResultCount, q.sort, q.filters, "NAME");
        }

        /// <summary>
        /// A page of the metrics whose incentive is like incentiveId, of the month and year when given.
        /// </summary>
        public async Task<FunctionResponse> getAllIncentiveMetricsMaster(ConnectingUser conUser, int page, int pageSize, string sort, string filter, string incentiveId, string month, string year)
        {
            // @incentiveId is compared with LIKE, so a pattern can be passed. Month and year
            // narrow the page only when given.
            string sql = MetricsQuery + " WHERE [INCENTIVEID] LIKE @incentiveId AND (@month IS NULL OR [MONTH] = @month) AND (@year IS NULL OR [YEAR] = @year)";
            return WithMessage(await _dbConnectionInfo.getPagedList(conUser, sql, page, pageSize, sort, filter, "METRICNAME",
                new { incentiveId, month = string.IsNullOrEmpty(month) ? null : month, year = string.IsNullOrEmpty(year) ? null : year }));
        }

        public async Task<FunctionResponse> getIncentiveMetricsById(ConnectingUser conUser, string incentiveId, string year, string month)
        {
            // Exact match on all three values; unlike in the paged list, none of them is optional.
            return WithMessage(await _dbConnectionInfo.getList(conUser, MetricsQuery + " WHERE [INCENTIVEID] = @incentiveId AND [YEAR] = @year AND [MONTH] = @month ORDER BY [METRICNAME]", new { incentiveId, year, month }));
        }

        public async Task<FunctionResponse> deleteIncentiveMetrics(ConnectingUser conUser, string metricsId, string year, int month)
        {
            return WithMessage(await _dbConnectionInfo.Run(conUser, async con =>
            {
                // A delete that removes no row answers error instead of ok.
                if (await con.ExecuteAsync("DELETE FROM [dbo].[INCENTIVE_METRICS] WHERE [METRICSID] = @metricsId AND [YEAR] = @year AND [MONTH] = @month", new { metricsId, year, month }) == 0)
                    return new FunctionResponse { status = "error", result = "Incentive metrics not found" };
                return new FunctionResponse { status = "ok", result = "Incentive metrics deleted" };
            }));
        }

        /// <summary>
        /// mode "add" inserts the metric, any other mode updates the one of its METRICSID, YEAR and MONTH.
        /// </summary>
        public async Task<FunctionResponse> SaveorEditIncentiveMetricsMaster(ConnectingUser conUser, string mode, IncentiveMetricsDto incentiveMetrics)
        {
            // A null body is rejected before any connection is used.
            if (incentiveMetrics == null)
                return new FunctionResponse { status = "error", result = "No data to save in Incentive metrics", message = "No data to save in Incentive metrics" };
            return WithMessage(await _dbConnectionInfo.Run(conUser, async con =>
            {
                if (string.Equals(mode, "add", System.StringComparison.OrdinalIgnoreCase))
                {
                    // METRICSID comes from the caller along with the other six columns.
                    await con.ExecuteAsync("INSERT INTO [dbo].[INCENTIVE_METRICS] ([METRICSID], [INCENTIVEID], [YEAR], [MONTH], [METRICNAME], [TARGET], [WEIGHTAGE]) VALUES (@METRICSID, @INCENTIVEID, @YEAR, @MONTH, @METRICNAME, @TARGET, @WEIGHTAGE)", incentiveMetrics);
                    return new FunctionResponse { status = "ok", result = "Incentive metrics saved", message = "Incentive metrics saved" };
                }
                // The row is found by METRICSID, YEAR and MONTH and may be moved to another
                // INCENTIVEID. If no row matches, the answer is an error.
                if (await con.ExecuteAsync("UPDATE [dbo].[INCENTIVE_METRICS] SET [INCENTIVEID] = @INCENTIVEID, [METRICNAME] = @METRICNAME, [TARGET] = @TARGET, [WEIGHTAGE] = @WEIGHTAGE WHERE [METRICSID] = @METRICSID AND [YEAR] = @YEAR AND [MONTH] = @MONTH", incentiveMetrics) == 0)
                    return new FunctionResponse { status = "error", result = "Incentive metrics not found" };
                return new FunctionResponse { status = "ok", result = "Incentive metrics updated", message = "Incentive metrics updated" };
            }));
        }

        /// <summary>
        /// The metrics as a DataSet of one table, for the Excel download.
        /// </summary>
        public Task<FunctionResponse> getIncentiveMetricsExcel(ConnectingUser conUser)
        {
            // Rows come ordered by YEAR, then MONTH, then METRICSID.
            return _dbConnectionInfo.getDataSet(conUser, "IncentiveMetrics", MetricsQuery + " ORDER BY [YEAR], [MONTH], [METRICSID]");
        }
    }
}
