/*
 * ASP.NET Core controller exposing authorized incentive and incentive-metrics endpoints. Each
 * action resolves the calling user from the request through AppState, passes it and the request
 * parameters to IncentiveDAL, and maps the returned FunctionResponse: status "ok" gives 200 and
 * any other status gives 400. Most success bodies are JSON strings built here with Newtonsoft,
 * while delete and save-edit hand the response object to the framework's own formatter. Error
 * bodies vary by action between response.result, response.message and the whole response. The
 * export action turns the first table of a DAL-built DataSet into an xlsx download.
 */
using System;
using System.Threading.Tasks;
using ERPServer.DataAccess;
using ERPServer.Models;
using ImsPosLibraryCore.DataAccessLayer;
using ImsPosLibraryCore.Models;
using ERPServer.Options;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Formatters;
using Microsoft.AspNetCore.Mvc.Infrastructure;

using Newtonsoft.Json;
using System.Data;
using ClosedXML.Excel;
using System.IO;
namespace ERPServer.Controllers;

public class IncentiveController : Controller
    {
        private IncentiveDAL _incentivecon;
        private JsonSerializerSettings _serializerSettings;
        private readonly AppState _appState;
        public IncentiveController(IncentiveDAL incentiveCon, AppState appState) {
            _incentivecon = incentiveCon;
            _appState = appState;
            // Indented formatting reaches only the calls that pass these settings; the error
            // branches in the first four actions serialize without them and come out compact.
            _serializerSettings = new JsonSerializerSettings {
                Formatting = Formatting.Indented
            };
        }
        [HttpPost]
        [Authorize]
        [Route("api/saveIncentive")]
        public async Task<IActionResult> SaveIncentive([FromBody] object incent)
        {
            // The user is resolved per request from the incoming HttpRequest, so every DAL call
            // below carries the caller's identity.
            ConnectingUser conUser = _appState.GetConnectingUser(this.Request);
            FunctionResponse response = await _incentivecon.SaveIncentive(conUser, incent);

            if (response.status == "ok") {

                // Unlike the get actions, the whole response is serialized here, status field
                // included, not just response.result.
                string result = JsonConvert.SerializeObject(response, this._serializerSettings);
                return new OkObjectResult(result); ;
            } else {
                // On failure this action returns response.result, whereas the metrics actions
                // return response.message.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result)); 
            }
                
        }

        [HttpGet]
        [Authorize]
        [Route("api/getIncentives")]
        public async Task<IActionResult> GetIncentives(PagedQueryRequestDto q)
        {
            ConnectingUser conUser = _appState.GetConnectingUser(this.Request);
            FunctionResponse response = await _incentivecon.GetIncentives(conUser, q);

            if (response.status == "ok") {
            string result = JsonConvert.SerializeObject(response.result, this._serializerSettings);
                return new OkObjectResult(result); ;
            } else {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result)); 
            }
                
        }

        [HttpGet]
        [Authorize]
        [Route("api/getIncentiveMetrics")]
        public async Task<IActionResult> GetIncentivesMetrics([FromQuery] int page, [FromQuery] int pageSize, [FromQuery] string sort, [FromQuery] string filter, [FromQuery] string year, [FromQuery] string month)
        {
            

            ConnectingUser conUser = _appState.GetConnectingUser(this.Request);
            FunctionResponse response = await _incentivecon.getAllIncentiveMetricsMaster(conUser,page, pageSize, sort, filter, "%", month, year);

            if (response.status == "ok") {
                
                string result = JsonConvert.SerializeObject(response.result, this._serializerSettings);
                return new OkObjectResult(result); ;
            } else {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(response.message));
            }

        }

        [HttpGet]
        [Authorize]
        [Route("api/getIncentiveMetricsById")]
        public async Task<IActionResult> GetIncentivesMetricsBy([FromQuery] string incentiveId, [FromQuery] string month, [FromQuery] string year)
        {
            

            ConnectingUser conUser = _appState.GetConnectingUser(this.Request);
            FunctionResponse response = await _incentivecon.getIncentiveMetricsById(conUser, incentiveId, year, month);

            if (response.status == "ok") {
                
                string result = JsonConvert.SerializeObject(response.result, this._serializerSettings);
                return new OkObjectResult(result); ;
            } else {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(response.message));
            }

        }

        [HttpPost]
        [Authorize]
        [Route("api/exportExcelIncentiveMetrics")]

        public async Task<IActionResult> ExportIncentiveMetricsExcel()
        {   
            DataSet dataset = new DataSet();

            ConnectingUser conUser = _appState.GetConnectingUser(this.Request);
            // No filters are read from the request; what the export contains is decided by the DAL
            // from the user alone.
            FunctionResponse response = await _incentivecon.getIncentiveMetricsExcel(conUser);

            if (response.status == "ok") {
                // The cast throws InvalidCastException if result is not a DataSet, and Tables[0]
                // throws if the set has no tables; neither is caught here.
                dataset=(DataSet)response.result;
            
                
                var workbook = new XLWorkbook();

                // Add the data table to its own sheet
                var worksheet1 = workbook.Worksheets.Add(dataset.Tables[0], "header");

                // The stream is not disposed here because the FileStreamResult returned below
                // writes it to the response and disposes it afterwards.
                var stream = new MemoryStream();

                workbook.SaveAs(stream);
                // SaveAs leaves the position at the end, so without this rewind the download would
                // be empty.
                stream.Position = 0;

                // No file name is given, so the response carries only the xlsx content type.
                return File(stream, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");

            } else {
                // The failure body is the whole response, indented with the shared settings.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(response, this._serializerSettings));

            }

        }

        [HttpDelete]
        [Authorize]
        [Route("api/delete-incentive-metrics")]
        public async Task<IActionResult> deleteIncentiveMetrics([FromQuery] string metricsId, [FromQuery] string year, [FromQuery] int month)
        {
            // Only this action and save-edit catch exceptions, turning them into a 400 with the
            // exception message; in the other actions an exception propagates to the framework.
            try {
                ConnectingUser conUser = _appState.GetConnectingUser(this.Request);
                FunctionResponse response = await _incentivecon.deleteIncentiveMetrics(conUser, metricsId, year, month);
                if (response.status == "ok") {
                    // Ok(response) leaves serialization to the configured output formatter rather
                    // than the Newtonsoft settings above.
                    return Ok(response);
                } else {
                    return BadRequest(response.message);
                }
            } catch(Exception ex) {
                return BadRequest(ex.Message);
            }
        } 

        [HttpPost]
        [Authorize]
        [Route("api/save-edit-incentive-metrics")]
        public async Task<IActionResult> SaveorEditIncentiveMetrics([FromQuery] string mode, [FromBody] IncentiveMetricsDto incentiveMetrics) {

            try {

                ConnectingUser conUser = _appState.GetConnectingUser(this.Request);
                // mode is passed through unchecked, so the DAL alone decides between saving and
                // editing.
                FunctionResponse response = await _incentivecon.SaveorEditIncentiveMetricsMaster(conUser, mode, incentiveMetrics);

                if (response.status == "ok") {

                    return Ok(response);
                } else {

                    return BadRequest(response.message);

                }


            } catch(Exception ex) {

                return BadRequest(ex.Message);

            }

        }


        /// <summary>
        /// Year 1 and day 1 are only placeholders to build a valid date; "MMMM" formats the full
        /// month name in the current culture, e.g. 3 gives "March" under an English culture.
        /// </summary>
        private string GetMonthName(int monthNumber)
        {
            if (monthNumber < 1 || monthNumber > 12)
            {
                throw new ArgumentOutOfRangeException(nameof(monthNumber), "Month number must be between 1 and 12.");
            }

            return new DateTime(1, monthNumber, 1).ToString("MMMM");
        }
    }
