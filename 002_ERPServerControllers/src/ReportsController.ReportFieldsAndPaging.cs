/*
 * Exposes three authorized report endpoints, each of which gets the caller from _appState and
 * hands the work to _con. A status of "ok" becomes a 200 response, and anything else becomes a 400
 * carrying JSON-serialized content. Two endpoints return JSON, and the third builds an Excel
 * workbook from the returned DataSet and streams it as a file.
 */
using ClosedXML.Excel;
using ERPServer.DataAccess;
using ERPServer.Options;
using ImsPosLibraryCore.Core;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System.Data;

namespace ERPServer.Controllers
{
    public partial class ReportsController : Controller
    {
        [HttpGet]
        [Authorize]
        [Route("api/GetDynamicReportFields/{rname}")]
        public async Task<IActionResult> GetDynamicReportFields(string rname)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);

            var result = _con.getDynamicFields(connectingUser, rname);

            // On success the whole result object is serialized, status included; on failure only
            // its result member is serialized, and without _serializerSettings.
            if (result.status == "ok")
            {
                return new OkObjectResult(JsonConvert.SerializeObject(result, _serializerSettings));
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
            }

        }

        [HttpGet]
        [Authorize]
        [Route("api/getAllReportPagedList/{prefix}")]
        public async Task<IActionResult> getChanelList([FromQuery] int currentPage, [FromQuery] int maxResultCount, [FromQuery] string sort, [FromQuery] string filters, string prefix)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            // Paging, sort and filter values are passed on as received from the query string,
            // while prefix comes from the route segment.
            var result = await _con.getReportPagedList(connectingUser, currentPage, maxResultCount, sort, filters, prefix);

            if (result.status == "ok")
            {
                return new OkObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }

        }
        [HttpPost]
        [Authorize]
        [Route("api/getCustomerListExcel")]
        public async Task<IActionResult> getCustomerListExcel()
        {
            DataSet dataSet = new DataSet();

            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            var result = await _con.getCustomerListExcel(connectingUser);

            if (result.status == "ok")
            {
                // The cast requires result to hold a DataSet; only its first table is written, as
                // a worksheet named "header".
                dataSet =(DataSet)result.result;


                var wb = new XLWorkbook();

                var ws = wb.Worksheets.Add(dataSet.Tables[0], "header");
                var memoryStream = new MemoryStream();
                wb.SaveAs(memoryStream);
                // SaveAs leaves the stream positioned at its end, so without rewinding, the file
                // result would send no bytes.
                memoryStream.Position = 0;


                return File(memoryStream, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
            }
            else
            {
                // Unlike the ok branch, the failure response serializes the whole result object.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result, _serializerSettings));
            }

        }
    }
}
