/*
 * Exposes authorized report endpoints that each take the connecting user from the request, hand it
 * with the request data to the data-access object or the report-library service, and turn the
 * returned FunctionResponse into an HTTP result. Sales-order lookup, library report loading and
 * report analysis map status "ok" to 200 and any other status to 400. Column-format save and
 * update return the service response as-is with 200. Exceptions caught in the try blocks come back
 * as 200 with status "error" and the exception message.
 */
using ERPServer.Models;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using ERPServer.DataAccess;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using ClosedXML.Excel;
using ReportLibrary.Interface;
using System.Collections.Generic;
using System.Linq;

namespace ERPServer.Controllers
{
    public partial class ReportsController : Controller
    {
        [HttpGet]
        [Authorize]
        [Route("api/getSO/{PARENT}")]
        public async Task<IActionResult> getSO(PagedQueryRequestDto query, string PARENT)
        {
        
            // This endpoint has no try/catch, so an exception from the data layer reaches the
            // framework instead of the error envelope the other endpoints build.
            var user = _appState.GetConnectingUser(Request);
            var result = await _con.getSO(user,query, PARENT);
            if (result.status == "ok")
            {
                // The result is serialized to a JSON string with the shared settings, so the
                // client receives a string body rather than an object; the failure branch below
                // uses the same settings.
                var json = JsonConvert.SerializeObject(result.result, _serializerSettings);

                return new OkObjectResult(json);
            }

            return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));


        }

        #region add reports from library
        [HttpPost]
        [Authorize]
        [Route("api/loadReportsFromLibrary")]
        public async Task<IActionResult> GetReportsFromLibrary([FromBody] reportCheck param)
        {
            try
            {
                var user = _appState.GetConnectingUser(Request);
                FunctionResponse result = await _reportlibraryService.GetReportsDynamically(user, param);
                if(result.status == "ok")
                {
                    // Only the inner result is kept, wrapped in a fresh envelope with status "ok".
                    return new OkObjectResult(new FunctionResponse() { status = "ok", result = result.result });

                }
                else
                {
                    // Unlike getSO, the failure body is serialized without _serializerSettings.
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));

                }
            }
            catch (Exception e)
            {
              
                // A failure here still answers 200, so callers must read the status field rather
                // than the HTTP code.
                return new OkObjectResult(new FunctionResponse() { status = "error", result = e.Message });
            }
        }

        #endregion


        [HttpGet]
        [Authorize]
        [Route("api/getReportForAnalysis")]
        public async Task<IActionResult> GetReportForAnalysis(string reportname) 
                    {
            try
            {
                var user = _appState.GetConnectingUser(Request);
                // The data-access call is synchronous; nothing in this method is awaited.
                var rresult = _con.GetReportForAnalysis(user,reportname);
                if (rresult.status == "ok")
                {
                    return new OkObjectResult(new FunctionResponse() { status = "ok", result = rresult.result });

                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(rresult.result));

                }
            }
            catch (Exception e)
            {

                return new OkObjectResult(new FunctionResponse() { status = "error", result = e.Message });
            }
        }

        #region savecolumnFormat
        [HttpPost]
        [Authorize]
        [Route("api/saveReportColumnFormat")]
        public async Task<IActionResult> SaveReportColumnFormat([FromBody] List<ERPServer.DataAccess.ReportColumnFormat> param)
        {
            try
            {
                // The posted list is copied into a new list before it is passed on; a null body
                // makes this constructor throw ArgumentNullException, which the catch returns as
                // status "error".
                var postdata = new List<ERPServer.DataAccess.ReportColumnFormat>(param);
                var user = _appState.GetConnectingUser(Request);
                FunctionResponse result = _con.saveReportColumnFormat(user,postdata);
                // Any status from the data layer, including a failure, is returned with 200.
                return new OkObjectResult(result);
            }
            catch (Exception e)
            {

                return new OkObjectResult(new FunctionResponse() { status = "error", result = e.Message });
            }
        }

        #endregion


        #region UPDATE COLUMN FORMAT
        [HttpPost]
        [Authorize]
        [Route("api/updateReportColumnFormat")]
        public async Task<IActionResult> updateReportColumnFormat([FromBody] List<ERPServer.DataAccess.ReportColumnFormat> param)
        {
            try
            {
                var postdata = new List<ERPServer.DataAccess.ReportColumnFormat>(param);
                var user = _appState.GetConnectingUser(Request);
                // Same flow as the save endpoint; only the data-access call differs.
                FunctionResponse result = _con.updateReportColumnFormat(user, postdata);
                return new OkObjectResult(result);
            }
            catch (Exception e)
            {

                return new OkObjectResult(new FunctionResponse() { status = "error", result = e.Message });
            }
        }

        #endregion

    }
}
