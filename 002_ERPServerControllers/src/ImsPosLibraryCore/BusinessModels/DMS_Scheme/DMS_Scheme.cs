using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using ImsPosLibraryCore.Models;

namespace ImsPosLibraryCore.BusinessModels.DMS_Scheme
{
    /// <summary>
    /// The DMS schemes (SCHEME_MASTER and its SCHEME_* detail tables): which active schemes hold an
    /// item, the discount a line earns, and one scheme with its details. A scheme is active when
    /// its STATUS is 1 and today is within FROMDATE..TODATE.
    /// </summary>
    public class DMS_Scheme
    {
        private const string Active = "m.[STATUS] = 1 AND CAST(GETDATE() AS DATE) BETWEEN CAST(m.[FROMDATE] AS DATE) AND CAST(m.[TODATE] AS DATE)";

        private static T Run<T>(ConnectingUser conUser, Func<SqlConnection, T> work, Func<Exception, T> error)
        {
            try
            {
                using (var con = new SqlConnection(conUser.userConnectionString))
                    return work(con);
            }
            catch (Exception ex)
            {
                return error(ex);
            }
        }

        /// <summary>
        /// Rows { MCODE, SCHEMENO } of the active combi schemes that hold one of the codes.
        /// itemList is the codes quoted ('' inside) and comma-joined.
        /// </summary>
        public FunctionResponse GetCombiScheme(ConnectingUser conUser, string itemList)
        {
            var codes = (itemList ?? "").Split(',').Select(c => c.Trim()).Where(c => c.Length > 1 && c.StartsWith("'") && c.EndsWith("'"))
                .Select(c => c.Substring(1, c.Length - 2).Replace("''", "'")).ToList();
            if (codes.Count == 0)
                return new FunctionResponse { status = "ok", result = new List<object>() };
            return Run(conUser, con => new FunctionResponse
            {
                status = "ok",
                result = con.Query("SELECT DISTINCT b.[MCODE], m.[SCHEMENO] FROM [dbo].[SCHEME_MASTER] m JOIN [dbo].[SCHEME_BRAND_DETAIL] b ON b.[SCHEMENO] = m.[SCHEMENO] WHERE m.[COMBI] = 1 AND " + Active + " AND b.[MCODE] IN @codes", new { codes }).ToList()
            }, ex => new FunctionResponse { status = "error", message = ex.Message });
        }

        /// <summary>
        /// The discount that an active scheme holding mCode (and the retailer, for a retailer-level
        /// scheme) gives: its slab is the range with the least UPTOQTY not below the measure that
        /// UPTOQTYTYPE names (QTY, AMOUNT or WEIGHT); a PERCENT slab gives VALUE percent of amt,
        /// any other VALUE itself. result is null when no scheme fits.
        /// </summary>
        public FunctionResponse<SchemeReturnModel> dmsIndividualScheme(ConnectingUser conUser, string mCode, double qty, string retailer, double mrp, double amt, double weight, double schemeQty, int retailerLevelSchemeType)
        {
            return Run(conUser, con =>
            {
                var slab = con.QueryFirstOrDefault("SELECT TOP 1 m.[SCHEMENO], ISNULL(r.[SCHEMETYPE], m.[SCHEMETYPE]) AS SCHEMETYPE, r.[VALUE] FROM [dbo].[SCHEME_MASTER] m"
                    + " JOIN [dbo].[SCHEME_BRAND_DETAIL] b ON b.[SCHEMENO] = m.[SCHEMENO]"
                    + " JOIN [dbo].[SCHEME_DISCOUNT_RANGE] r ON r.[SCHEMENO] = m.[SCHEMENO]"
                    + " WHERE b.[MCODE] = @mCode AND " + Active
                    + " AND (ISNULL(m.[RETAILERLEVELSCHEME], 0) = 0 OR EXISTS (SELECT 1 FROM [dbo].[SCHEME_RETAILER_DETAIL] d WHERE d.[SCHEMENO] = m.[SCHEMENO] AND d.[RETAILERCODE] = @retailer))"
                    + " AND r.[UPTOQTY] >= CASE UPPER(r.[UPTOQTYTYPE]) WHEN 'AMOUNT' THEN @amt WHEN 'AMT' THEN @amt WHEN 'WEIGHT' THEN @weight ELSE @qty END"
                    + " ORDER BY r.[UPTOQTY], m.[SCHEMENO]", new { mCode, retailer, qty, amt, weight });
                if (slab == null)
                    return new FunctionResponse<SchemeReturnModel> { status = "ok" };
                double value = Convert.ToDouble(slab.VALUE ?? 0m);
                string type = ((string)slab.SCHEMETYPE ?? "").ToUpperInvariant();
                return new FunctionResponse<SchemeReturnModel>
                {
                    status = "ok",
                    result = new SchemeReturnModel
                    {
                        SCHEMENO = slab.SCHEMENO,
                        MCODE = mCode,
                        DISCOUNTAMOUNT = type == "PERCENT" || type == "%" ? amt * value / 100 : value
                    }
                };
            }, ex => new FunctionResponse<SchemeReturnModel> { status = "error" });
        }

        /// <summary>
        /// The SCHEME_MASTER row of schemeNo with its detail rows; "error" when there is none.
        /// </summary>
        public FunctionResponse schemeView(ConnectingUser conUser, string schemeNo, string incid)
        {
            return Run(conUser, con =>
            {
                var param = new { schemeNo };
                var master = con.QueryFirstOrDefault<ERPServer.Models.SCHEME_MASTER>("SELECT * FROM [dbo].[SCHEME_MASTER] WHERE [SCHEMENO] = @schemeNo", param);
                if (master == null)
                    return new FunctionResponse { status = "error", message = "Scheme " + schemeNo + " not found", result = "Scheme " + schemeNo + " not found" };
                return new FunctionResponse
                {
                    status = "ok",
                    result = new
                    {
                        SCHEME_MASTER = master,
                        SCHEME_DISCOUNT_RANGE = con.Query<ERPServer.Models.SCHEME_DISCOUNT_RANGE>("SELECT * FROM [dbo].[SCHEME_DISCOUNT_RANGE] WHERE [SCHEMENO] = @schemeNo ORDER BY [UPTOQTY]", param),
                        SCHEME_AREA_DETAIL = con.Query<ERPServer.Models.SCHEME_AREA_DETAIL>("SELECT * FROM [dbo].[SCHEME_AREA_DETAIL] WHERE [SCHEMENO] = @schemeNo", param),
                        SCHEME_BRAND_DETAIL = con.Query<ERPServer.Models.SCHEME_BRAND_DETAIL>("SELECT * FROM [dbo].[SCHEME_BRAND_DETAIL] WHERE [SCHEMENO] = @schemeNo", param),
                        SCHEME_CHANNEL_EXCLUSION = con.Query<ERPServer.Models.SCHEME_CHANNEL_EXCLUSION>("SELECT * FROM [dbo].[SCHEME_CHANNEL_EXCLUSION] WHERE [SCHEMENO] = @schemeNo", param),
                        SCHEME_RETAILER_DETAIL = con.Query<ERPServer.Models.SCHEME_RETAILER_DETAIL>("SELECT * FROM [dbo].[SCHEME_RETAILER_DETAIL] WHERE [SCHEMENO] = @schemeNo", param),
                        SCHEME_SUBTYPE_EXCLUSION = con.Query<ERPServer.Models.SCHEME_SUBTYPE_EXCLUSION>("SELECT * FROM [dbo].[SCHEME_SUBTYPE_EXCLUSION] WHERE [SCHEMENO] = @schemeNo", param)
                    }
                };
            }, ex => new FunctionResponse { status = "error", message = ex.Message, result = ex.Message });
        }
    }
}
