using ClosedXML.Excel;
using System;
using System.Data;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using ImsPosLibraryCore.Models;
using ERPServer.Options;
using Microsoft.AspNetCore.Authorization;
using ERPServer.DataAccess;
using System.Collections.Generic;

namespace ERPServer.Controllers
{
    public partial class ReportsController : Controller
    {

        [HttpPost("api/getSalesHierachyMasterByFilter")]
        [Authorize]
        public async Task<IActionResult> getSalesHierachyMasterByFilter()
        {

            DataSet ds = new DataSet();
            var user = _appState.GetConnectingUser(Request);
            dynamic r = await _con.GetSalesHierachyMasterByFilter(user);
            {
                // Only a status of "ok" yields a workbook; anything else returns 400 with the
                // serialized result.
                if (r.status == "ok")
                {
                    ds = r.result;

                    XLWorkbook wb = new XLWorkbook();

                    // Only the first table of the result set is exported, as a single sheet named
                    // "header"; an empty result set has no table here and throws.
                    var ws = wb.Worksheets.Add(ds.Tables[0], "header");
                    MemoryStream MyMemoryStream = new MemoryStream();

                    wb.SaveAs(MyMemoryStream);
                    MyMemoryStream.Position = 0;
                    // The stream is rewound so the file result reads the workbook from its start;
                    // without it the response body would be empty.
                    return File(MyMemoryStream, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(r.result, _serializerSettings));
                }
            }

        }
        [HttpPost("api/updateReportMaster")]
        [Authorize]
        public async Task<IActionResult> updateReportMaster([FromBody] ERPServer.Models.ReportMaster_J reportParam)
        {
            // Any exception from the data layer is turned into an error response with a 200 status
            // carrying the exception message.
            try
            {
                var user = _appState.GetConnectingUser(Request);
                var result = await _con.updateReportMaster(user, reportParam);
                return new OkObjectResult(result);
            }
            catch (Exception ex)
            {
                return new OkObjectResult(new FunctionResponse() { status = "error", result = ex.Message.ToString() }); ;

            }

        }
        #if false // the fuller copy stands in ReportsController.LibraryAndColumnFormats.cs
        [HttpPost("api/updateReportColumnFormat")]
        [Authorize]
        public async Task<IActionResult> updateReportColumnFormat([FromBody] List<ReportColumnFormat> param)
        {
            var user = _appState.GetConnectingUser(Request);
            var result = await _con.updateReportColumnFormat(user, param);

            // Both branches send the whole serialized response with a 200 status; the status field
            // is the only failure signal.
            if (result.status == "ok")
                return new OkObjectResult(JsonConvert.SerializeObject(result, _serializerSettings));
            else
                return new OkObjectResult(JsonConvert.SerializeObject(result, _serializerSettings));

        }
        #endif
        [HttpPost("api/refreshReportColumnFormate")]
        [Authorize]
        public async Task<IActionResult> refreshReportColumnFormate([FromBody] reportCheck param)
        {
            var user = _appState.GetConnectingUser(Request);
            dynamic result = await _con.refreshReportColumnFormate(user, param);

            // On failure only the inner result is returned, not the status wrapper, and still with
            // a 200 response, so callers must inspect the body to detect errors.
            if (result.status == "ok")
                return new OkObjectResult(JsonConvert.SerializeObject(result, _serializerSettings));
            else
                return new OkObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));

        }

    }
}
