/*
 * Exposes the financial and stock report endpoints of the reports controller, each of which reads
 * the calling user from the request, hands that user and the query or body values to the
 * data-access object _con, and turns its FunctionResponse into an HTTP result. There are three
 * patterns. Report details and report titles reply 200 with the response serialized using the
 * shared _serializerSettings, or 400 with only its result serialized. Ledger, voucher register and
 * day book return the response object as is. The POST reports check the status like the first
 * group and also catch exceptions.
 */
using ERPServer.DataAccess;
using ImsPosLibraryCore.Models;
using ERPServer.Options;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using ImsPosLibraryCore.BusinessModels;
using Newtonsoft.Json;
using System.Reflection.Metadata;
using Microsoft.AspNetCore.Hosting;
using OBexcel = ClosedXML.Excel;
using Microsoft.Net.Http.Headers;
using Microsoft.AspNetCore.SignalR.Protocol;
using System.Data.SqlClient;

namespace ERPServer.Controllers
{
    public partial class ReportsController : Controller
    {
        /// <summary>
        /// Returns report details for the calling user; there is no try/catch, so an exception
        /// thrown by the data layer propagates out of the action.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getReportDetails")]
        public async Task<IActionResult> getReportDetails()
        {
            // The ConnectingUser is resolved from the request and passed on, so the data layer
            // works in that user's context.
            ConnectingUser cu = _appState.GetConnectingUser(Request);
            var ds = _con.getReportDetails(cu);
            // Only the exact status "ok" counts as success; any other value, including null, goes
            // to the 400 branch.
            if (ds.status == "ok")
            {
                var result = JsonConvert.SerializeObject(ds, _serializerSettings);
                return Ok(result);
            }
            else
            {
                // The 400 body carries just the result field, such as an error message, serialized
                // without _serializerSettings rather than the whole response.
                return BadRequest(JsonConvert.SerializeObject(ds.result));
            }

        }

        /// <summary>
        /// Query values are passed through as strings with no parsing here, so date formats and
        /// codes are interpreted by the data layer.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getLedgerVoucherData")]
        public async Task<IActionResult> getLedgerVoucherData([FromQuery] string DATE1, string DATE2, string ACID, string DIV, string summaryReport, string type)
        {
            try
            {
                ConnectingUser cu = _appState.GetConnectingUser(Request);
                // Whatever status the data layer reports, the response object is returned with
                // 200, so callers must read its status field themselves.
                var fr = await _con.getLedgerVoucherData(cu, DATE1, DATE2, ACID, DIV, summaryReport, type);
                return Ok(fr);
            }
            catch (Exception ex)
            {
                // An exception is also reported as 200, with status "error" and the exception
                // message as result, matching the shape of a normal response.
                var fr = new FunctionResponse() { status = "error", result = ex.Message };
                return Ok(fr);
            }
        }

        /// <summary>
        /// Uses the same pattern as the ledger endpoint, with the voucher type, date range,
        /// narration flag and division as inputs.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getVoucherRegisterData")]
        public async Task<IActionResult> getVoucherRegisterData([FromQuery] string VTYPE, string DATE1, string DATE2, string SHOWNARATION, string DIV)
        {
            try
            {
                ConnectingUser cu = _appState.GetConnectingUser(Request);
                var fr = await _con.getVoucherRegisterData(cu, VTYPE, DATE1, DATE2, SHOWNARATION, DIV);
                return Ok(fr);
            }
            catch (Exception ex)
            {
                var fr = new FunctionResponse() { status = "error", result = ex.Message };
                return Ok(fr);
            }
        }

        /// <summary>
        /// Day book data comes from the same data-access call as the voucher register, with
        /// identical arguments, so both routes return the same result for the same query.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getDayBookData")]
        public async Task<IActionResult> getDayBookData([FromQuery] string VTYPE, string DATE1, string DATE2, string SHOWNARATION, string DIV)
        {
            try
            {
                ConnectingUser cu = _appState.GetConnectingUser(Request);
                var fr = await _con.getVoucherRegisterData(cu, VTYPE, DATE1, DATE2, SHOWNARATION, DIV);
                return Ok(fr);
            }
            catch (Exception ex)
            {
                var fr = new FunctionResponse() { status = "error", result = ex.Message };
                return Ok(fr);
            }
        }

        /// <summary>
        /// The body is accepted as an untyped object and forwarded unchanged, so its expected
        /// fields are defined by getTrialBalanceData.
        /// </summary>
        [HttpPost]
        [Authorize]
        [Route("api/getTrialBalanceData")]
        public async Task<IActionResult> getTrialBalanceData([FromBody] object param)
        {
            try
            {
                ConnectingUser cu = _appState.GetConnectingUser(Request);
                var fr = await _con.getTrialBalanceData(cu, param);
                if (fr.status == "ok")
                {
                    var result = JsonConvert.SerializeObject(fr, _serializerSettings);
                    return Ok(result);
                }
                // A non-"ok" status yields 400, but a thrown exception is caught below and yields
                // 200 with status "error", so clients see two failure shapes.
                return BadRequest(JsonConvert.SerializeObject(fr.result));
            }
            catch (Exception ex)
            {
                var fr = new FunctionResponse() { status = "error", result = ex.Message };
                return Ok(fr);
            }
        }

        /// <summary>
        /// Stock calculation follows the same body-forwarding pattern, returning 200 with
        /// serialized JSON text on "ok" and 400 with the result otherwise.
        /// </summary>
        [HttpPost]
        [Authorize]
        [Route("api/stockCalculation")]
        public async Task<IActionResult> stockCalculation([FromBody] object param)
        {
            try
            {
                ConnectingUser cu = _appState.GetConnectingUser(Request);
                var fr = await _con.stockCalculation(cu, param);
                if (fr.status == "ok")
                {
                    var result = JsonConvert.SerializeObject(fr, _serializerSettings);
                    return Ok(result);
                }
                return BadRequest(JsonConvert.SerializeObject(fr.result));
            }
            catch (Exception ex)
            {
                var fr = new FunctionResponse() { status = "error", result = ex.Message };
                return Ok(fr);
            }
        }

        /// <summary>
        /// Profit and loss data uses the same status handling as the trial balance endpoint.
        /// </summary>
        [HttpPost]
        [Authorize]
        [Route("api/getProfitLossData")]
        public async Task<IActionResult> getProfitLossData([FromBody] object param)
        {
            try
            {
                ConnectingUser cu = _appState.GetConnectingUser(Request);
                var fr = await _con.getProfitLossData(cu, param);
                if (fr.status == "ok")
                {
                    var result = JsonConvert.SerializeObject(fr, _serializerSettings);
                    return Ok(result);
                }
                return BadRequest(JsonConvert.SerializeObject(fr.result));
            }
            catch (Exception ex)
            {
                var fr = new FunctionResponse() { status = "error", result = ex.Message };
                return Ok(fr);
            }
        }

        /// <summary>
        /// Balance sheet data uses the same status handling as the trial balance endpoint.
        /// </summary>
        [HttpPost]
        [Authorize]
        [Route("api/getBalanceSheetData")]
        public async Task<IActionResult> getBalanceSheetData([FromBody] object param)
        {
            try
            {
                ConnectingUser cu = _appState.GetConnectingUser(Request);
                var fr = await _con.getBalanceSheetData(cu, param);
                if (fr.status == "ok")
                {
                    var result = JsonConvert.SerializeObject(fr, _serializerSettings);
                    return Ok(result);
                }
                return BadRequest(JsonConvert.SerializeObject(fr.result));
            }
            catch (Exception ex)
            {
                var fr = new FunctionResponse() { status = "error", result = ex.Message };
                return Ok(fr);
            }
        }
        /// <summary>
        /// The route is named for transfer-out variance and differs from the method name, so
        /// clients must call the route. Unlike the other POST endpoints, the body is bound to a
        /// typed FunctionRequest of StockVariance.
        /// </summary>
        [HttpPost]
        [Authorize]
        [Route("api/getStockVarianceReportForTransferout")]
        public async Task<IActionResult> getStockVarianceReport([FromBody] FunctionRequest<StockVariance> param)
        {
            try
            {
                ConnectingUser cu = _appState.GetConnectingUser(Request);
                // The typed request is passed whole to the data layer, which builds the variance
                // report from it.
                FunctionResponse fr = await _con.getStockVarianceRpoert(cu, param);
                if (fr.status == "ok")
                {
                    var result = JsonConvert.SerializeObject(fr, _serializerSettings);
                    return Ok(result);
                }
                return BadRequest(JsonConvert.SerializeObject(fr.result));
            }
            catch (Exception ex)
            {
                var fr = new FunctionResponse() { status = "error", result = ex.Message };
                return Ok(fr);
            }
        }




        /// <summary>
        /// The report name comes from the URL path segment rather than the query string.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getReportTitle/{reportName}")]
        public async Task<IActionResult> GetReportTitle(string reportName)
        {
            ConnectingUser cu = _appState.GetConnectingUser(Request);
            // This is awaited, unlike the details call, but is still outside any try/catch, so a
            // failure propagates instead of becoming an "error" response.
            var ds = await _con.getReportTitle(cu, reportName);
            if (ds.status == "ok")
            {
                var result = JsonConvert.SerializeObject(ds, _serializerSettings);
                return Ok(result);
            }
            else
            {
                // Same 400 shape as the report details endpoint, carrying only the serialized
                // result.
                return BadRequest(JsonConvert.SerializeObject(ds.result));
            }
        }


    }

}
